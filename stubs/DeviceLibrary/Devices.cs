// Stand-in for the device vendor's library behind 003's interfaces. It is not the vendor's code:
// two simulated hearing aids, on the left and right port of the first programmer, with a library
// id, a parameter lock opened by four keys, NVM memories of parameters, tone output and a
// frequency response computed from their parameters. Each prints what it is told.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SDLib
{
    /// <summary>
    /// The stand-in's one public entry point: the library's product manager.
    /// </summary>
    public static class ProductManagerFactory
    {
        public static IProductManager CreateProductManager()
        {
            return new SimProductManager();
        }
    }

    internal static class Sim
    {
        public const string Programmer = "Communication Accelerator Adaptor";
        public const string EmptyProgrammer = "Simulated USB Programmer";
        public const string NoHardware = "Cannot configure the communication hardware or driver. Check that the hardware and drivers are installed correctly.";
        public const string SendFailure = "An error occurred sending data. Check your communication hardware.";

        public static Exception No()
        {
            return new NotSupportedException("Not in the device library stand-in.");
        }
    }

    internal abstract class SimObject : ISDObject
    {
        private readonly Dictionary<int, uint> languageRefs = new Dictionary<int, uint>();

        public uint GetLanguageRef(int index)
        {
            uint value;
            return languageRefs.TryGetValue(index, out value) ? value : 0u;
        }

        public void SetLanguageRef(int index, uint languageRef)
        {
            languageRefs[index] = languageRef;
        }
    }

    /// <summary>
    /// A simulated hearing aid: its NVM memories and active memory hold parameter values by id.
    /// </summary>
    internal class SimDevice
    {
        public static readonly SimDevice Left = new SimDevice("Left hearing aid", 1001);
        public static readonly SimDevice Right = new SimDevice("Right hearing aid", 1002);

        public readonly string Name;
        public readonly int SerialId;
        public readonly int LibraryId = 4660;
        public readonly int ProductId = 1;
        public readonly int[] Keys = { 11, 22, 33, 44 };
        public bool Locked = true;
        public bool Muted;
        public readonly Dictionary<int, Dictionary<string, int>> Nvm = new Dictionary<int, Dictionary<string, int>>();
        public Dictionary<string, int> Active = new Dictionary<string, int>();

        private SimDevice(string name, int serialId)
        {
            Name = name;
            SerialId = serialId;
        }

        public static SimDevice At(string programmer, CommunicationPort port)
        {
            return programmer == Sim.Programmer ? (port == CommunicationPort.kLeft ? Left : Right) : null;
        }

        public Dictionary<string, int> Space(int memory)
        {
            if (memory == (int)ParameterSpace.kActiveMemory)
            {
                return Active;
            }
            Dictionary<string, int> values;
            if (!Nvm.TryGetValue(memory, out values))
            {
                Nvm[memory] = values = new Dictionary<string, int>();
            }
            return values;
        }

        public void Say(string format, params object[] args)
        {
            Console.WriteLine(Name + ": " + string.Format(format, args));
        }
    }

    internal class SimProductManager : SimObject, IProductManager
    {
        private static readonly string[] Programmers = { Sim.Programmer, Sim.EmptyProgrammer };

        private static readonly Dictionary<string, string> ErrorNames = new Dictionary<string, string>
        {
            { "E_SEND_DATA", Sim.SendFailure },
            { "E_NO_HARDWARE", Sim.NoHardware },
            { "E_PARAMETERS_LOCKED", "The parameters of the device are locked." }
        };

        public uint Version { get { return 1; } }
        public string BLEDriverPath { get; set; }

        public ILibrary LoadLibraryFromFile(string path)
        {
            return SimLibrary.Load(path);
        }

        public ICommunicationAdaptor CreateCommunicationInterface(string interfaceName, CommunicationPort port, string interfaceOptions)
        {
            if (!Programmers.Contains(interfaceName))
            {
                throw new InvalidOperationException(Sim.NoHardware);
            }
            return new SimAdaptor(interfaceName, port);
        }

        public string GetDetailedErrorStringFromName(string errorName)
        {
            string text;
            return ErrorNames.TryGetValue(errorName ?? string.Empty, out text) ? text : string.Empty;
        }

        public string GetCommunicationInterfaceString(int index)
        {
            return Programmers[index];
        }

        public int GetCommunicationInterfaceCount()
        {
            return Programmers.Length;
        }

        public IManufacturing GetManufacturing()
        {
            return new SimManufacturing();
        }

        /// <summary>
        /// The members from here on only throw NotSupportedException in this stub, unlike the
        /// vendor library, which implements them.
        /// </summary>
        public IAsyncResult BeginScanForWirelessDevices(WirelessProgrammerType interfaceName, string comPort, CommunicationPort port, string interfaceOptions, bool clearBondTable) { throw Sim.No(); }
        public IScanList EndScanForWirelessDevices(IAsyncResult async) { throw Sim.No(); }
        public string GetErrorString(int errorCode) { throw Sim.No(); }
        public string GetDetailedErrorString(int errorCode) { throw Sim.No(); }
        public int GetErrorCodeFromName(string errorName) { throw Sim.No(); }
        public ICommunicationAdaptor CreateWirelessCommunicationInterface(string uuid) { throw Sim.No(); }
        public IEventHandler GetEventHandler() { throw Sim.No(); }
        public IWirelessControl GetWirelessControl() { throw Sim.No(); }
        public IiOSConnectedDeviceList iOSGetConnectedDevices() { throw Sim.No(); }
        public IConnectedDeviceList WirelessGetConnectedDevices() { throw Sim.No(); }
    }

    internal class SimAdaptor : SimObject, ICommunicationAdaptor
    {
        private readonly SimDevice device;
        private readonly CommunicationPort port;

        public SimAdaptor(string programmer, CommunicationPort port)
        {
            this.port = port;
            device = SimDevice.At(programmer, port);
        }

        public SimDevice Device
        {
            get
            {
                if (device == null)
                {
                    throw new InvalidOperationException(Sim.SendFailure);
                }
                return device;
            }
        }

        public bool VerifyNvmWrites { get; set; }

        public IDeviceInfo DetectDevice()
        {
            Device.Say("detected on the {0} port (library {1}, {2})", port == CommunicationPort.kLeft ? "left" : "right", Device.LibraryId, Device.Locked ? "locked" : "unlocked");
            return new SimDeviceInfo(Device);
        }

        public void UnlockParameterAccess(int key0, int key1, int key2, int key3)
        {
            bool match = Device.Keys.SequenceEqual(new[] { key0, key1, key2, key3 });
            Device.Locked &= !match;
            Device.Say(match ? "parameters unlocked" : "wrong unlock keys, parameters stay locked");
        }

        public void CloseDevice()
        {
            if (device != null)
            {
                device.Locked = true;
                device.Say("closed, parameters locked");
            }
        }

        public void LockParameterAccess()
        {
            Device.Locked = true;
        }

        public int LastError { get { return 0; } }
        public bool MuteDuringCommunication { get; set; }
        public IAsyncResult BeginDetectDevice() { throw Sim.No(); }
        public IDeviceInfo EndDetectDevice(IAsyncResult async) { throw Sim.No(); }
        public bool CheckDevice() { throw Sim.No(); }
        public IAsyncResult BeginCheckDevice() { throw Sim.No(); }
        public bool EndCheckDevice(IAsyncResult async) { throw Sim.No(); }
        public void ClearBondTableOnDevice() { throw Sim.No(); }
        public void EnterPairingMode() { throw Sim.No(); }
        public void SetEventHandler(IEventHandler eventhandler) { throw Sim.No(); }
        public void Connect() { throw Sim.No(); }
        public void Disconnect() { throw Sim.No(); }
    }

    internal class SimDeviceInfo : SimObject, IDeviceInfo
    {
        private readonly SimDevice device;
        private readonly bool locked;

        public SimDeviceInfo(SimDevice device)
        {
            this.device = device;
            locked = device.Locked;
        }

        public int LibraryId { get { return device.LibraryId; } }
        public int ProductId { get { return device.ProductId; } }
        public int SerialId { get { return device.SerialId; } }
        public bool IsValid { get { return true; } }
        public bool ParameterLockState { get { return locked; } }
        public int ChipId { get { throw Sim.No(); } }
        public int ChipVersion { get { throw Sim.No(); } }
        public int HybridId { get { throw Sim.No(); } }
        public string FirmwareId { get { throw Sim.No(); } }
        public string FirmwareVersion { get { throw Sim.No(); } }
        public string RadioApplicationVersion { get { throw Sim.No(); } }
        public string RadioBootloaderVersion { get { throw Sim.No(); } }
        public string RadioSoftDeviceVersion { get { throw Sim.No(); } }
        public int HybridSerial { get { throw Sim.No(); } }
        public int HybridRevision { get { throw Sim.No(); } }
    }

    /// <summary>
    /// Tones on the hearing aid of the product it is set to.
    /// </summary>
    internal class SimManufacturing : SimObject, IManufacturing
    {
        private SimProduct product;

        public void SetProduct(IProduct product)
        {
            this.product = (SimProduct)product;
        }

        public void GenerateTone(int frequency, int amplitude)
        {
            product.Device.Say("tone {0} Hz at {1} dB", frequency, amplitude);
        }

        public void StopTone()
        {
            product.Device.Say("tone stopped");
        }

        public ITestBoxList TestBoxList { get { throw Sim.No(); } }
        public int NumberOfLevelDetectors { get { throw Sim.No(); } }
        public int SampleRate { get { throw Sim.No(); } }
        public void ReadLevelDetectors(int length, double[] level) { throw Sim.No(); }
        public void PrepareDeviceForModeling(bool enable) { throw Sim.No(); }
        public void InitializeDevice(ICommunicationAdaptor adaptor) { throw Sim.No(); }
        public double ReadPreampGain(TransducerPort port) { throw Sim.No(); }
        public double ReadLevelDetector(TransducerPort port) { throw Sim.No(); }
        public void SetCompensationGain(TransducerPort port, double gain) { throw Sim.No(); }
        public void SetSerialID(int serial) { throw Sim.No(); }
        public void ConfigureDevice() { throw Sim.No(); }
        public void SetParameterLockKey(int key0, int key1, int key2, int key3) { throw Sim.No(); }
        public void WriteManufacturerData(int offset, int length, byte[] data) { throw Sim.No(); }
        public int GetManufacturerDataAreaLength() { throw Sim.No(); }
        public void WriteVoiceAlert(int length, byte[] data) { throw Sim.No(); }
        public double GetCompensationGainValue(TransducerPort port) { throw Sim.No(); }
    }

    /// <summary>
    /// Work on a thread whose progress callers poll.
    /// </summary>
    internal class SimAsyncResult : SimObject, IAsyncResult
    {
        private readonly System.Threading.Tasks.Task task;
        private int progress;

        public SimAsyncResult(int maximum, Action<Action> work)
        {
            ProgressMaximum = maximum;
            task = System.Threading.Tasks.Task.Run(() => work(() => System.Threading.Interlocked.Increment(ref progress)));
        }

        public bool IsCanceled { get { return false; } }
        public bool IsFinished { get { return task.IsCompleted; } }
        public int ProgressMaximum { get; private set; }

        public int GetProgressValue()
        {
            return progress;
        }

        public void GetResult()
        {
            task.GetAwaiter().GetResult();
        }

        public void Cancel() { throw Sim.No(); }
    }
}
