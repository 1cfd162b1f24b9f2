// Stand-in for the NOAHlink programmer's COM library (namespace himsa) and its communication
// toolkit (namespace com.signaklara.ctk). It is not the vendor's code: one simulated programmer
// stands behind both, and prints what it is told so a run can be read.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace himsa
{
    public enum PLAYER_STATE
    {
        START = 0,
        PLAY = 1,
        STOPPING = 2,
        STOPPED = 3,
        RESET = 4
    }

    public interface INOAHlink
    {
        void SetPlayerProperties(byte handle, int volumeLeft, int reserved1, int reserved2, int volumeRight, int reserved3, int reserved4, PLAYER_STATE state, int reserved5);
        void SendPlayerPackage(byte handle, ref byte[] data, ref PLAYER_STATE playerState, ref int freeBytes, ref int numPlayedBytes);
    }

    public class NOAHlinkClass : INOAHlink
    {
        public void SetPlayerProperties(byte handle, int volumeLeft, int reserved1, int reserved2, int volumeRight, int reserved3, int reserved4, PLAYER_STATE state, int reserved5)
        {
            SimulatedProgrammer.Instance.CheckHandle(handle).SetState(state, volumeLeft, volumeRight);
        }

        public void SendPlayerPackage(byte handle, ref byte[] data, ref PLAYER_STATE playerState, ref int freeBytes, ref int numPlayedBytes)
        {
            SimulatedProgrammer.Instance.CheckHandle(handle).Send(data, out playerState, out freeBytes, out numPlayedBytes);
        }
    }

    /// <summary>
    /// The simulated programmer: an I2C link to the left device and an audio player whose FIFO
    /// drains in real time while it plays.
    /// </summary>
    internal class SimulatedProgrammer
    {
        public const int FifoBytes = 24000;
        // The FIFO counts free space in 3-byte words.
        public const int BytesPerWord = 3;
        public const int BytesPerSecond = 16000;

        public static readonly SimulatedProgrammer Instance = new SimulatedProgrammer();

        public readonly byte Handle = 7;
        public bool Initialized;
        public bool Connected;
        public bool AudioEnabled;

        private readonly Queue<byte> fifo = new Queue<byte>();
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private PLAYER_STATE state = PLAYER_STATE.STOPPED;
        private int volumeLeft;
        private int volumeRight;
        private long played;
        private double drainedUntil;

        public SimulatedProgrammer CheckHandle(byte handle)
        {
            if (!Initialized || handle != Handle)
            {
                throw new COMException("Invalid NOAHlink handle " + handle);
            }
            return this;
        }

        public void SetState(PLAYER_STATE newState, int left, int right)
        {
            lock (fifo)
            {
                Drain();
                if (newState == PLAYER_STATE.START || newState == PLAYER_STATE.RESET)
                {
                    fifo.Clear();
                }
                if (newState != state || left != volumeLeft || right != volumeRight)
                {
                    Console.WriteLine("NOAHlink: player {0}, volume L={1} R={2}, {3} bytes queued", newState, left, right, fifo.Count);
                }
                volumeLeft = left;
                volumeRight = right;
                state = newState;
                drainedUntil = clock.Elapsed.TotalSeconds;
            }
        }

        public void Send(byte[] data, out PLAYER_STATE playerState, out int freeBytes, out int numPlayedBytes)
        {
            lock (fifo)
            {
                Drain();
                int room = FifoBytes - fifo.Count;
                if (data.Length > room)
                {
                    throw new COMException("Player FIFO overflow");
                }
                foreach (byte b in data)
                {
                    fifo.Enqueue(b);
                }
                playerState = state;
                freeBytes = (FifoBytes - fifo.Count) / BytesPerWord;
                numPlayedBytes = (int)played;
            }
        }

        // Plays what the elapsed time allows; a drained STOPPING player reports STOPPED.
        private void Drain()
        {
            double now = clock.Elapsed.TotalSeconds;
            if (state == PLAYER_STATE.PLAY || state == PLAYER_STATE.STOPPING)
            {
                int n = Math.Min(fifo.Count, (int)((now - drainedUntil) * BytesPerSecond));
                for (int i = 0; i < n; i++)
                {
                    fifo.Dequeue();
                }
                played += n;
                drainedUntil += (double)n / BytesPerSecond;
                if (state == PLAYER_STATE.STOPPING && fifo.Count == 0)
                {
                    state = PLAYER_STATE.STOPPED;
                    Console.WriteLine("NOAHlink: player STOPPED ({0} bytes played)", played);
                }
            }
            if (fifo.Count == 0)
            {
                drainedUntil = now;
            }
        }
    }
}

namespace com.signaklara.ctk
{
    using himsa;

    public interface IProtocol
    {
        void Init(string interfaceSettings, string protocolSettings);
        string SpecialFunction(string function);
        void SendReceive(int sendLength, int receiveLength, ref byte[] dataIn, ref byte[] dataOut);
        void Close();
    }

    public interface IDebugInterface
    {
        void Connect();
    }

    public interface ICommunicationInterface
    {
        IProtocol CreateProtocol(string protocolName);
    }

    public interface ICommunicationManager
    {
        ICommunicationInterface GetCommunicationInterface(string interfaceName);
        IDebugInterface CreateDebugInterface(IProtocol protocol, string mode);
    }

    public class CCommunicationManagerClass : ICommunicationManager
    {
        public ICommunicationInterface GetCommunicationInterface(string interfaceName)
        {
            if (interfaceName != "NOAHlink")
            {
                throw new COMException("Unknown communication interface " + interfaceName);
            }
            return new NOAHlinkInterface();
        }

        public IDebugInterface CreateDebugInterface(IProtocol protocol, string mode)
        {
            return new DebugInterface();
        }
    }

    internal class NOAHlinkInterface : ICommunicationInterface
    {
        public IProtocol CreateProtocol(string protocolName)
        {
            if (protocolName != "I2C")
            {
                throw new COMException("Unknown protocol " + protocolName);
            }
            return new I2CProtocol();
        }
    }

    internal class I2CProtocol : IProtocol
    {
        private static SimulatedProgrammer Programmer
        {
            get { return SimulatedProgrammer.Instance; }
        }

        public void Init(string interfaceSettings, string protocolSettings)
        {
            Programmer.Initialized = true;
            Console.WriteLine("NOAHlink: I2C init \"{0}\" \"{1}\"", interfaceSettings, protocolSettings);
        }

        public string SpecialFunction(string function)
        {
            if (!Programmer.Initialized)
            {
                throw new COMException("Protocol not initialized");
            }
            switch (function)
            {
                case "GetNOAHlinkHandle":
                    return Programmer.Handle.ToString();
                case "EnableAudio":
                case "DisableAudio":
                    Programmer.AudioEnabled = function == "EnableAudio";
                    Console.WriteLine("NOAHlink: audio {0}", Programmer.AudioEnabled ? "enabled" : "disabled");
                    return "";
                default:
                    throw new COMException("Unknown special function " + function);
            }
        }

        public void SendReceive(int sendLength, int receiveLength, ref byte[] dataIn, ref byte[] dataOut)
        {
            if (!Programmer.Connected)
            {
                throw new COMException("Device not connected");
            }
            Console.WriteLine("NOAHlink: I2C write {0}", BitConverter.ToString(dataIn, 0, sendLength));
            // The answer is only zeros of the asked length, because this stub reads nothing back.
            // An I2C read returns the bytes the device sends.
            dataOut = new byte[receiveLength];
        }

        public void Close()
        {
            Programmer.Initialized = false;
            Programmer.Connected = false;
            Console.WriteLine("NOAHlink: protocol closed");
        }
    }

    internal class DebugInterface : IDebugInterface
    {
        public void Connect()
        {
            if (!SimulatedProgrammer.Instance.Initialized)
            {
                throw new COMException("Protocol not initialized");
            }
            SimulatedProgrammer.Instance.Connected = true;
            Console.WriteLine("NOAHlink: connected to the device");
        }
    }
}
