/*
 * Declares one programmable device made from a product definition. It holds per-memory and system
 * parameter lists and live readouts such as RMS level, battery voltage and mute state. It also
 * offers operations to initialize, configure, read, write, reset and close the device over a
 * communication adaptor. Most operations come as a blocking call plus a Begin form returning an
 * IAsyncResult. Some of them also have an End method that takes that IAsyncResult and yields the
 * result, in the .NET asynchronous pattern.
 */
using System;

namespace SDLib
{
    public interface IProduct : ISDObject
    {
        IProductDefinition Definition { get; }
        IParameterMemoryList Memories { get; }
        IParameterMemory SystemMemory { get; }
        int CurrentMemory { get; set; }
        InputSignalType InputSignal { get; set; }
        IGraphDefinitionList Graphs { get; }
        ILiveDisplayList LiveDisplays { get; }
        IChirpToolResultList ChirpToolFrequencyResponse { get; }
        IChirpToolResultList ChirpToolImpulseResponse { get; }
        int SampleRate { get; }
        ChirpToolStatusType ChirpToolStatus { get; }
        bool Muted { get; }
        bool Rebooted { get; }
        int Ear { get; }
        double BatteryAverageVoltage { get; }
        string DeviceMACAddress { get; }
        double RMSLevel { get; }
        bool ClippingIndicator { get; }

        /// <summary>
        /// The blocking form reports success as a bool, and EndInitializeDevice yields the same
        /// bool for the Begin form.
        /// </summary>
        bool InitializeDevice(ICommunicationAdaptor adaptor);
        IAsyncResult BeginInitializeDevice(ICommunicationAdaptor adaptor);
        bool EndInitializeDevice(IAsyncResult async);
        void CloseDevice();
        IAsyncResult BeginCloseDevice();
        void ConfigureDevice();
        IAsyncResult BeginConfigureDevice();
        /// <summary>
        /// The ParameterSpace argument names which memory is moved: system, active or one of the
        /// numbered memories.
        /// </summary>
        void ReadParameters(ParameterSpace memory);
        IAsyncResult BeginReadParameters(ParameterSpace memory);
        void WriteParameters(ParameterSpace memory);
        IAsyncResult BeginWriteParameters(ParameterSpace memory);
        /// <summary>
        /// The read forms return nothing and put their bytes into the caller's array, given an
        /// offset and length. EndReadManufacturerData does the same for the Begin form.
        /// </summary>
        void ReadManufacturerData(int offset, int length, byte[] data);
        IAsyncResult BeginReadManufacturerData(int offset, int length);
        void EndReadManufacturerData(IAsyncResult async, int length, byte[] data);
        void WriteManufacturerData(int offset, int length, byte[] data);
        IAsyncResult BeginWriteManufacturerData(int offset, int length, byte[] data);
        /// <summary>
        /// Transducer data is passed as two arrays, freq and data, for one port and model type,
        /// with a single length for both.
        /// </summary>
        void SetTransducerModelData(TransducerPort port, TransducerModelType type, int length, double[] freq, double[] data);
        void SetTransducerModel(TransducerPort port, ITransducerModel model);
        void MuteDevice(bool enable);
        IAsyncResult BeginMuteDevice(bool enable);
        void ResetDevice();
        IAsyncResult BeginResetDevice();
        void RefreshParameters();
        ITransducerModel GetDefaultTransducerModel(TransducerPort port);
        string GenerateLog(LogType type);
        IAsyncResult BeginGenerateLog(LogType type);
        string EndGenerateLog(IAsyncResult async);
        int ReadArdId();

        /// <summary>
        /// Voice alert calls pass byte buffers together with an explicit length. The used and total
        /// memory reads return plain ints, and the hash read fills a caller's array.
        /// </summary>
        void WriteVoiceAlert(int length, byte[] data);
        int ReadVoiceAlertsUsedMemory();
        int ReadVoiceAlertsTotalMemory();
        void ReadVoiceAlertHashes(int length, byte[] data);
        void ResetDataLog(LogType type);

        IAsyncResult BeginWriteVoiceAlert(int length, byte[] data);
        IAsyncResult BeginReadVoiceAlertHashes(int length);
        IAsyncResult BeginReadVoiceAlertsUsedMemory();
        IAsyncResult BeginReadVoiceAlertsTotalMemory();

        int EndReadVoiceAlertsTotalMemory(IAsyncResult async);
        int EndReadVoiceAlertsUsedMemory(IAsyncResult async);
        void EndReadVoiceAlertHashes(IAsyncResult async, int length, byte[] data);

        int GetAlertsCount();
        void PlayAcousticIndicator(string eventArg);

        IAsyncResult BeginRunChirpTool();
        ITransducerModel GetTransducerModel(TransducerPort port);

        void EnableAirplaneMode();
    }
}
