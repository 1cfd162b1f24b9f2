/*
 * Declares an enumerable set of test boxes that can be looked up by string id.
 */
using System.Collections.Generic;

namespace SDLib
{
    public interface ITestBoxList : ISDObject, System.Collections.IEnumerable
    {
        int Count { get; }
        ITestBox GetById(string id);
        bool ContainsId(string id);
    }
}
