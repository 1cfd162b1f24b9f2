// Stand-in for the wireless programmer's BLE driver (namespaces Nibelung.CPD, Nibelung.CPD.Device,
// Nibelung.CPD.GATT and Nibelung.Domain). It is not the vendor's code: a simulated programmer on
// USB scans and finds simulated hearing aids, which answer over GATT and print what they receive
// and send. Only the members that the NoahLink library calls are here.
using System;
using System.Collections.Generic;
using System.Linq;
using Nibelung.CPD.Device;
using Nibelung.CPD.GATT;
using Nibelung.Domain;

namespace Nibelung.Domain
{
    public enum AddressType
    {
        Public,
        Random
    }

    public sealed class Uuid : IEquatable<Uuid>
    {
        private readonly Guid value;

        public Uuid(string uuid)
        {
            value = Guid.Parse(uuid);
        }

        public bool Equals(Uuid other)
        {
            return !ReferenceEquals(other, null) && value == other.value;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Uuid);
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        public override string ToString()
        {
            return value.ToString();
        }

        public static bool operator ==(Uuid a, Uuid b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(Uuid a, Uuid b)
        {
            return !(a == b);
        }
    }
}

namespace Nibelung.CPD.GATT
{
    public interface IGattObject
    {
        Uuid Uuid { get; }
    }

    /// <summary>
    /// GATT objects by UUID; a UUID that is not there gives null.
    /// </summary>
    public class GattCollection<T> : List<T>, IReadOnlyCollection<T> where T : class, IGattObject
    {
        public GattCollection(IEnumerable<T> items) : base(items)
        {
        }

        public T this[Uuid uuid]
        {
            get { return this.FirstOrDefault(item => item.Uuid == uuid); }
        }

        public T this[string uuid]
        {
            get
            {
                Guid guid;
                return Guid.TryParse(uuid, out guid) ? this[new Uuid(uuid)] : null;
            }
        }
    }

    public class CharacteristicValue
    {
        public CharacteristicValue(byte[] data)
        {
            Data = data;
        }

        public IReadOnlyCollection<byte> Data { get; private set; }
    }

    public interface IService : IGattObject
    {
        IReadOnlyCollection<ICharacteristic> Characteristics { get; }
    }

    public interface ICharacteristic : IGattObject
    {
        CharacteristicValue ReadValue();
        void WriteValue(byte[] value);
        void WriteValueWithoutResponse(byte[] value);
        void EnableNotification(Action<byte[]> callback);
        void DisableNotification();
    }
}

namespace Nibelung.CPD.Device
{
    public interface IBleDevice
    {
        string Address { get; }
        AddressType AddressType { get; }
        string Name { get; }
        int RSSI { get; }
        byte[] ManufacturingData { get; }
        int MtuSize { get; }
        int MaxRxOctets { get; }
        int MaxTxOctets { get; }
        IReadOnlyCollection<IService> Services { get; }
        event EventHandler Disconnected;
        void Connect();
        void Disconnect();
        void ForgetServices();
    }
}

namespace Nibelung.CPD
{
    public enum LedPattern
    {
        Off,
        On,
        Scanning,
        Disconnected,
        Received
    }

    public interface ILed
    {
        void SetLeds(LedPattern pattern);
    }

    public class ScannedDeviceUpdateEventArgs : EventArgs
    {
        public ScannedDeviceUpdateEventArgs(IBleDevice device)
        {
            Device = device;
        }

        public IBleDevice Device { get; private set; }
    }

    public interface ICPDevice
    {
        ILed LED { get; }
        IEnumerable<IBleDevice> ScannedDevices { get; }
        event EventHandler<ScannedDeviceUpdateEventArgs> OnScannedDevicesUpdates;
        event EventHandler<string> OnUsbDisconnected;
        void StartScanning(bool clearScannedDevices);
        void StopScanning();
    }

    /// <summary>
    /// The driver's entry point: the programmers plugged in on USB.
    /// </summary>
    public static class CPDeviceManager
    {
        public static ICPDevice[] GetDevices()
        {
            return Simulation.Plugged ? new ICPDevice[] { Simulation.Programmer } : new ICPDevice[0];
        }
    }

    /// <summary>
    /// What the simulation is made of: one programmer on USB and the hearing aids in its range.
    /// A test or a run plugs and unplugs the programmer here.
    /// </summary>
    public static class Simulation
    {
        public const string ServiceUuid = "6e400001-b5a3-f393-e0a9-e50e24dcca9e";
        public const string CommandUuid = "6e400002-b5a3-f393-e0a9-e50e24dcca9e";
        public const string LongCommandUuid = "6e400003-b5a3-f393-e0a9-e50e24dcca9e";
        public const string StreamUuid = "6e400004-b5a3-f393-e0a9-e50e24dcca9e";
        public const string UserDataUuid = "6e400005-b5a3-f393-e0a9-e50e24dcca9e";

        public static readonly List<SimulatedHearingAid> HearingAids = new List<SimulatedHearingAid>
        {
            new SimulatedHearingAid("D0:5F:64:00:00:01", "HA Left", -52, true),
            new SimulatedHearingAid("D0:5F:64:00:00:02", "HA Right", -61, false)
        };

        public static SimulatedProgrammer Programmer = new SimulatedProgrammer();

        /// <summary>
        /// NIBELUNG_SIM_PLUGGED=0 starts the simulation with no programmer on USB.
        /// </summary>
        public static bool Plugged = Environment.GetEnvironmentVariable("NIBELUNG_SIM_PLUGGED") != "0";

        public static void Unplug()
        {
            Plugged = false;
            Console.WriteLine("Programmer: removed from USB");
            Programmer.RaiseUsbDisconnected();
            Programmer = new SimulatedProgrammer();
        }
    }

    public class SimulatedProgrammer : ICPDevice, ILed
    {
        private readonly List<IBleDevice> scanned = new List<IBleDevice>();

        public ILed LED
        {
            get { return this; }
        }

        public IEnumerable<IBleDevice> ScannedDevices
        {
            get { return scanned.ToArray(); }
        }

        public event EventHandler<ScannedDeviceUpdateEventArgs> OnScannedDevicesUpdates;
        public event EventHandler<string> OnUsbDisconnected;

        public void SetLeds(LedPattern pattern)
        {
            Console.WriteLine("Programmer: LEDs {0}", pattern);
        }

        public void StartScanning(bool clearScannedDevices)
        {
            Console.WriteLine("Programmer: scanning");
            if (clearScannedDevices)
            {
                scanned.Clear();
            }
            foreach (SimulatedHearingAid aid in Simulation.HearingAids.Where(a => !scanned.Contains(a)))
            {
                scanned.Add(aid);
                EventHandler<ScannedDeviceUpdateEventArgs> handler = OnScannedDevicesUpdates;
                if (handler != null)
                {
                    handler(this, new ScannedDeviceUpdateEventArgs(aid));
                }
            }
        }

        public void StopScanning()
        {
            Console.WriteLine("Programmer: scan stopped, {0} devices found", scanned.Count);
        }

        internal void RaiseUsbDisconnected()
        {
            foreach (SimulatedHearingAid aid in scanned.OfType<SimulatedHearingAid>().Where(a => a.IsConnected))
            {
                aid.Drop(false);
            }
            EventHandler<string> handler = OnUsbDisconnected;
            if (handler != null)
            {
                handler(this, "Noahlink Wireless disconnected from USB");
            }
        }
    }

    /// <summary>
    /// A hearing aid with 256 bytes of memory. A command is [code, arguments...]: 0x01 writes
    /// [offset, bytes...] and answers [0x01, 0x00]; 0x02 reads [offset, count] and answers [0x02,
    /// bytes...]; any other code answers [code, 0xEE]. Short commands are written to the command
    /// characteristic and their answer read from it; long commands travel COBS-framed (zero
    /// delimited) on the long-command characteristic, and their answer comes back as notifications.
    /// </summary>
    public class SimulatedHearingAid : IBleDevice
    {
        private readonly byte[] memory = new byte[256];
        private readonly Queue<byte> answer = new Queue<byte>();
        private readonly List<byte> longCommand = new List<byte>();
        private readonly GattCollection<IService> noServices = new GattCollection<IService>(new IService[0]);
        private GattCollection<IService> services;
        private Action<byte[]> longCommandNotify;

        public SimulatedHearingAid(string address, string name, int rssi, bool supportsLongCommands)
        {
            Address = address;
            Name = name;
            RSSI = rssi;
            ManufacturingData = Enumerable.Range(0, 48).Select(i => (byte)(0xA0 + i)).ToArray();
            SupportsLongCommands = supportsLongCommands;
            services = noServices;
        }

        public string Address { get; private set; }
        public AddressType AddressType { get { return AddressType.Public; } }
        public string Name { get; private set; }
        public int RSSI { get; private set; }
        public byte[] ManufacturingData { get; private set; }
        public int MtuSize { get { return 247; } }
        public int MaxRxOctets { get { return 251; } }
        public int MaxTxOctets { get { return 27; } }
        public bool SupportsLongCommands { get; private set; }
        public bool IsConnected { get; private set; }

        public IReadOnlyCollection<IService> Services
        {
            get { return services; }
        }

        public event EventHandler Disconnected;

        public void Connect()
        {
            if (!Simulation.Plugged)
            {
                throw new InvalidOperationException("No programmer");
            }
            IsConnected = true;
            var characteristics = new List<ICharacteristic>
            {
                new Characteristic(Simulation.CommandUuid, ReadAnswer, Execute),
                new Characteristic(Simulation.StreamUuid, null, data => Console.WriteLine("{0}: stream {1}", Name, BitConverter.ToString(data))),
                new Characteristic(Simulation.UserDataUuid, () => memory.Take(16).ToArray(), data => Array.Copy(data, memory, Math.Min(16, data.Length)))
            };
            if (SupportsLongCommands)
            {
                characteristics.Add(new Characteristic(Simulation.LongCommandUuid, null, ReceiveLongCommand, notify => longCommandNotify = notify));
            }
            services = new GattCollection<IService>(new IService[] { new Service(Simulation.ServiceUuid, characteristics) });
            Console.WriteLine("{0}: connected, MTU {1}", Name, MtuSize);
        }

        public void Disconnect()
        {
            Drop(true);
        }

        // A link lost with the programmer is not reported: nothing is left to report it.
        internal void Drop(bool report)
        {
            IsConnected = false;
            answer.Clear();
            longCommand.Clear();
            Console.WriteLine("{0}: disconnected", Name);
            EventHandler handler = Disconnected;
            if (report && handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public void ForgetServices()
        {
            services = noServices;
        }

        private void CheckLink()
        {
            if (!IsConnected)
            {
                throw new InvalidOperationException(Name + " is not connected");
            }
        }

        private void Execute(byte[] command)
        {
            CheckLink();
            Console.WriteLine("{0}: command {1}", Name, BitConverter.ToString(command));
            foreach (byte b in Answer(command))
            {
                answer.Enqueue(b);
            }
        }

        private byte[] Answer(byte[] command)
        {
            byte code = command[0];
            if (code == 0x01 && command.Length >= 2)
            {
                Array.Copy(command, 2, memory, command[1], Math.Min(command.Length - 2, memory.Length - command[1]));
                return new byte[] { 0x01, 0x00 };
            }
            if (code == 0x02 && command.Length == 3)
            {
                return new[] { code }.Concat(memory.Skip(command[1]).Take(command[2])).ToArray();
            }
            return new byte[] { code, 0xEE };
        }

        // An answer is read in pieces of at most one ATT payload; with nothing left the read is empty.
        private byte[] ReadAnswer()
        {
            CheckLink();
            var piece = new List<byte>();
            while (answer.Count > 0 && piece.Count < MtuSize - 3)
            {
                piece.Add(answer.Dequeue());
            }
            Console.WriteLine("{0}: answer {1}", Name, piece.Count == 0 ? "(empty)" : BitConverter.ToString(piece.ToArray()));
            return piece.ToArray();
        }

        private void ReceiveLongCommand(byte[] data)
        {
            CheckLink();
            if (data.Length > MtuSize - 3)
            {
                throw new InvalidOperationException("ATT write longer than the MTU");
            }
            foreach (byte b in data)
            {
                if (b != 0)
                {
                    longCommand.Add(b);
                    continue;
                }
                byte[] command = CobsDecode(longCommand);
                longCommand.Clear();
                Console.WriteLine("{0}: long command {1}", Name, BitConverter.ToString(command));
                byte[] frame = CobsEncode(Answer(command));
                Console.WriteLine("{0}: long answer {1}", Name, BitConverter.ToString(frame));
                for (int i = 0; i < frame.Length && longCommandNotify != null; i += MtuSize - 3)
                {
                    longCommandNotify(frame.Skip(i).Take(MtuSize - 3).ToArray());
                }
            }
        }

        private static byte[] CobsDecode(List<byte> encoded)
        {
            var decoded = new List<byte>();
            for (int i = 0; i < encoded.Count; )
            {
                int code = encoded[i++];
                for (int j = 1; j < code && i < encoded.Count; j++)
                {
                    decoded.Add(encoded[i++]);
                }
                if (code < 0xFF && i < encoded.Count)
                {
                    decoded.Add(0);
                }
            }
            return decoded.ToArray();
        }

        private static byte[] CobsEncode(byte[] data)
        {
            var encoded = new List<byte> { 0 };
            int codeAt = 0;
            foreach (byte b in data)
            {
                if (b != 0)
                {
                    encoded.Add(b);
                }
                if (b == 0 || encoded.Count - codeAt == 0xFF)
                {
                    encoded[codeAt] = (byte)(encoded.Count - codeAt);
                    codeAt = encoded.Count;
                    encoded.Add(0);
                }
            }
            encoded[codeAt] = (byte)(encoded.Count - codeAt);
            encoded.Add(0);
            return encoded.ToArray();
        }
    }

    internal class Service : IService
    {
        public Service(string uuid, IEnumerable<ICharacteristic> characteristics)
        {
            Uuid = new Uuid(uuid);
            Characteristics = new GattCollection<ICharacteristic>(characteristics);
        }

        public Uuid Uuid { get; private set; }
        public IReadOnlyCollection<ICharacteristic> Characteristics { get; private set; }
    }

    internal class Characteristic : ICharacteristic
    {
        private readonly Func<byte[]> read;
        private readonly Action<byte[]> write;
        private readonly Action<Action<byte[]>> subscribe;

        public Characteristic(string uuid, Func<byte[]> read, Action<byte[]> write, Action<Action<byte[]>> subscribe = null)
        {
            Uuid = new Uuid(uuid);
            this.read = read;
            this.write = write;
            this.subscribe = subscribe;
        }

        public Uuid Uuid { get; private set; }

        public CharacteristicValue ReadValue()
        {
            if (read == null)
            {
                throw new InvalidOperationException("Characteristic " + Uuid + " is not readable");
            }
            return new CharacteristicValue(read());
        }

        public void WriteValue(byte[] value)
        {
            write(value);
        }

        /// <summary>
        /// Both writes act alike in this stub. Over BLE, a write with response is acknowledged by
        /// the device, and a write without response gets no acknowledgement.
        /// </summary>
        public void WriteValueWithoutResponse(byte[] value)
        {
            write(value);
        }

        public void EnableNotification(Action<byte[]> callback)
        {
            if (subscribe == null)
            {
                throw new InvalidOperationException("Characteristic " + Uuid + " does not notify");
            }
            subscribe(callback);
        }

        public void DisableNotification()
        {
            if (subscribe != null)
            {
                subscribe(null);
            }
        }
    }
}
