/*
 * Declares the library's public contract as enums and interfaces only, with no behaviour of its
 * own. Every interface extends ISDObject. Each list interface pairs a Count with the non-generic
 * IEnumerable, so enumerated items arrive as object and must be cast. The communication adaptor
 * offers detection and checking both as direct calls and as Begin/End pairs linked by an
 * IAsyncResult. Libraries expose products and transducer models, and graph definitions create
 * graphs.
 */
using System;
using System.Collections.Generic;

namespace SDLib
{
    public enum ChirpToolStatusType
    {
        /// <summary>
        /// This member is implicitly 0, so default(ChirpToolStatusType) reads as unknown rather
        /// than OK. The same holds for the first member of the other enums here that have no
        /// explicit values.
        /// </summary>
        kUnknownStatus,
        kChirpOK,
        kChirpLimit,
        kChirpSaturated
    }

    /// <summary>
    /// The values are explicit and not contiguous, and some are written in hex. As a result,
    /// default(ChipId) is 0, which names no member.
    /// </summary>
    public enum ChipId
    {
        /// <summary>
        /// This member is -1, so it is never the default value and has to be assigned deliberately.
        /// </summary>
        kUnknownChipId = -1,
        kParagonChipId = 68,
        kDuetChipId = 64,
        kFoundationChipId = 65,
        kVoyageurChipId = 66,
        kWolverineChipId = 194,
        kGP522ChipId = 0x900,
        kGP523ChipId = 0x3500,
        kER102ChipId = 0x3000,
        kNP5ChipId = 6
    }

    public enum CommunicationPort
    {
        /// <summary>
        /// kLeft is 0, so an unset CommunicationPort field holds kLeft.
        /// </summary>
        kLeft,
        kRight
    }

    public enum DeviceCompatibility
    {
        kUnknownCompatibility,
        kCompatibleUpToDate,
        kCompatibleNewer,
        kCompatibleOlder,
        kCompatibleRecover,
        kIncompatible
    }

    public enum EventType
    {
        kUnknownEvent,
        kVolumeEvent,
        kScanEvent,
        kConnectionEvent,
        kActiveEvent,
        kMemoryEvent,
        kBatteryEvent,
        kAuxAttenuationEvent,
        kMicAttenuationEvent,
        kExitEvent
    }

    public enum GraphId
    {
        kUnknownGraph,
        kFrequencyResponseGraph,
        kInputOutputCurveGraph,
        kFrequencyResponseGainGraph,
        kNoiseShapingGraph
    }

    public interface IAdvertisementData : ISDObject
    {
        string Name { get; }
        string Id { get; }
        string ManufacturingData { get; }
    }

    /// <summary>
    /// Inside SDLib this name resolves to this interface rather than System.IAsyncResult, even with
    /// the using System directive. Code that imports both namespaces must qualify the name or the
    /// compiler reports it as ambiguous.
    /// </summary>
    public interface IAsyncResult : ISDObject
    {
        bool IsCanceled { get; }
        bool IsFinished { get; }
        int ProgressMaximum { get; }
        void Cancel();
        /// <summary>
        /// The current value comes from a method call while the bound is a property, so a caller
        /// polls this and compares it with ProgressMaximum.
        /// </summary>
        int GetProgressValue();
        /// <summary>
        /// This method returns nothing. Typed results come from the adaptor's End methods, which
        /// take this object.
        /// </summary>
        void GetResult();
    }

    public interface IChirpToolResultList : ISDObject, System.Collections.IEnumerable
    {
        int Count { get; }
    }

    public interface ICommunicationAdaptor : ISDObject
    {
        bool VerifyNvmWrites { get; set; }
        int LastError { get; }
        bool MuteDuringCommunication { get; set; }
        IDeviceInfo DetectDevice();
        /// <summary>
        /// The returned object goes to EndDetectDevice, which yields the same IDeviceInfo as
        /// DetectDevice. The CheckDevice pair works the same way and yields a bool.
        /// </summary>
        IAsyncResult BeginDetectDevice();
        IDeviceInfo EndDetectDevice(IAsyncResult async);
        bool CheckDevice();
        IAsyncResult BeginCheckDevice();
        bool EndCheckDevice(IAsyncResult async);
        void CloseDevice();
        void LockParameterAccess();
        /// <summary>
        /// The key is taken as four ints, the same shape that IManufacturing.SetParameterLockKey
        /// accepts.
        /// </summary>
        void UnlockParameterAccess(int key0, int key1, int key2, int key3);
        void ClearBondTableOnDevice();
        void EnterPairingMode();
        void SetEventHandler(IEventHandler eventhandler);
        void Connect();
        void Disconnect();
    }

    public interface IConnectedDevice : ISDObject
    {
        string Name { get; }
        string Id { get; }
    }

    public interface IConnectedDeviceList : ISDObject, System.Collections.IEnumerable
    {
        int Count { get; }
    }

    public interface IDeviceInfo : ISDObject
    {
        int LibraryId { get; }
        int ProductId { get; }
        /// <summary>
        /// This is an int rather than the ChipId enum, so compare it with a cast, for example
        /// (ChipId)info.ChipId == ChipId.kNP5ChipId. An int with no matching member still casts
        /// without error.
        /// </summary>
        int ChipId { get; }
        int ChipVersion { get; }
        int HybridId { get; }
        string FirmwareId { get; }
        string FirmwareVersion { get; }
        int SerialId { get; }
        bool IsValid { get; }
        bool ParameterLockState { get; }
        string RadioApplicationVersion { get; }
        string RadioBootloaderVersion { get; }
        string RadioSoftDeviceVersion { get; }
        int HybridSerial { get; }
        int HybridRevision { get; }
    }

    public interface IEvent : ISDObject
    {
        EventType Type { get; }
        string Data { get; }
    }

    public interface IEventHandler : ISDObject
    {
        IEvent GetEvent();
        void Exit();
    }

    public interface IFreqPoint : ISDObject
    {
        double Frequency { get; }
        double Magnitude { get; }
        double Phase { get; }
    }

    public interface IFreqPointList : ISDObject, System.Collections.IEnumerable
    {
        int Count { get; }
    }

    public interface IGraph : ISDObject
    {
        GraphId Id { get; }
        IParameterList GraphSettings { get; }
        /// <summary>
        /// The length is passed separately from the array instead of being read from data.Length.
        /// CalculatePoints has the same shape.
        /// </summary>
        void SetDomain(int length, double[] data);
        void CalculatePoints(int length, double[] data);
    }

    public interface IGraphDefinition : ISDObject
    {
        GraphId Id { get; }
        IGraph CreateGraph();
    }

    public interface IGraphDefinitionList : ISDObject, System.Collections.IEnumerable
    {
        int Count { get; }
        /// <summary>
        /// ContainsId lets a caller test for an id before calling GetById. ILiveDisplayList offers
        /// the same pair keyed by LiveDisplayType.
        /// </summary>
        IGraphDefinition GetById(GraphId id);
        bool ContainsId(GraphId id);
    }

    public interface IIndexedList : ISDObject, System.Collections.IEnumerable
    {
        int Count { get; }
    }

    public interface IIndexedTextList : ISDObject, System.Collections.IEnumerable
    {
        int Count { get; }
    }

    public interface ILibrary : ISDObject
    {
        int LibraryId { get; }
        string Description { get; }
        IProductDefinitionList Products { get; }
        ITransducerModelList TransducerModels { get; }
        string PlatformName { get; }
        bool HasKey { get; }
        void UnlockLibrary(string key);
    }

    public interface ILiveDisplay : ISDObject
    {
        string Name { get; }
        LiveDisplayType Type { get; }
        string Read();
        void Start();
        void Stop();
    }

    public interface ILiveDisplayList : ISDObject, System.Collections.IEnumerable
    {
        int Count { get; }
        ILiveDisplay GetById(LiveDisplayType id);
        bool ContainsId(LiveDisplayType id);
    }

    public interface IManufacturing : ISDObject
    {
        ITestBoxList TestBoxList { get; }
        int NumberOfLevelDetectors { get; }
        int SampleRate { get; }
        void SetProduct(IProduct product);
        void ReadLevelDetectors(int length, double[] level);
        void PrepareDeviceForModeling(bool enable);
        void InitializeDevice(ICommunicationAdaptor adaptor);
        double ReadPreampGain(TransducerPort port);
        void GenerateTone(int frequency, int amplitude);
        double ReadLevelDetector(TransducerPort port);
        void SetCompensationGain(TransducerPort port, double gain);
        void SetSerialID(int serial);
        void ConfigureDevice();
        void StopTone();
        void SetParameterLockKey(int key0, int key1, int key2, int key3);
        /// <summary>
        /// The offset and length address a region of the manufacturer data area, whose size
        /// GetManufacturerDataAreaLength reports.
        /// </summary>
        void WriteManufacturerData(int offset, int length, byte[] data);
        int GetManufacturerDataAreaLength();
        void WriteVoiceAlert(int length, byte[] data);
        double GetCompensationGainValue(TransducerPort port);
    }
}
