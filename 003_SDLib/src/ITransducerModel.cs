/*
 * Declares a transducer model with an id, a model type, frequency point data, and ArdId values
 * passed through an int array.
 */
using System;

namespace SDLib
{
    public interface ITransducerModel : ISDObject
    {
        string Id { get; }
        TransducerModelType Type { get; }
        int ArdIdLength { get; }
        IFreqPointList Data { get; }
        void ArdId(int length, int[] data);
    }
}
