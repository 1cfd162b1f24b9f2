/*
 * Declares a connected device seen on iOS, with a name and an id, and an enumerable list of them
 * that exposes only a count.
 */
using System.Collections.Generic;

namespace SDLib
{
    public interface IiOSConnectedDevice : ISDObject
    {
        string Name { get; }
        string Id { get; }
    }

    public interface IiOSConnectedDeviceList  : ISDObject, System.Collections.IEnumerable
    {
        int Count { get; }
    }
}
