/*
 * Declares an enumerable set of product definitions that can be looked up by integer id.
 */
using System.Collections.Generic;

namespace SDLib
{
    public interface IProductDefinitionList : ISDObject, System.Collections.IEnumerable
    {
        int Count { get; }
        IProductDefinition GetById(int id);
        bool ContainsId(int id);
    }
}
