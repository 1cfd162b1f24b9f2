/*
 * Declares an enumerable set of parameter memories that exposes only a count, with no lookup.
 */
using System.Collections.Generic;

namespace SDLib
{
    public interface IParameterMemoryList : ISDObject, System.Collections.IEnumerable
    {
        int Count { get; }
    }
}
