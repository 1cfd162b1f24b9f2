/*
 * Declares an enumerable set of parameters that can be looked up or tested by string id.
 */
using System.Collections.Generic;

namespace SDLib
{
    public interface IParameterList : ISDObject, System.Collections.IEnumerable
    {
        int Count { get; }
        IParameter GetById(string id);
        bool ContainsId(string id);
    }
}
