/*
 * Declares an enumerable set of transducer models, looked up by the pair of string id and model
 * type rather than by id alone.
 */
using System.Collections.Generic;

namespace SDLib
{
    public interface ITransducerModelList : ISDObject, System.Collections.IEnumerable
    {
        int Count { get; }
        ITransducerModel GetByIdAndType(string id, TransducerModelType type);
        bool Contains(string id, TransducerModelType type);
    }
}
