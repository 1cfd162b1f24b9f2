// Stand-in for the Bluetooth dongle's driver (Transfer). It is not the vendor's code: a simulated
// dongle on USB with four simulated earbuds in range. The dongle scans, connects, opens the data
// channel and carries big-data frames; the earbuds answer the fitting library's commands
// (EarbudCommand) and keep their state. Each prints what it is told and answers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GalnoZo.MemoryModules;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class Transfer
{
    /// <summary>
    /// 1 when the dongle is there.
    /// </summary>
    public static int Init()
    {
        // No device is looked for: the dongle is always reported as present.
        Console.WriteLine("Dongle: initialized");
        return 1;
    }

    public static unsafe int SendData(int tag1, int tag2, ref byte data, int size, int type)
    {
        byte[] bytes = new byte[size];
        fixed (byte* source = &data)
        {
            for (int i = 0; i < size; i++)
            {
                bytes[i] = source[i];
            }
        }
        Dongle.Instance.Take(tag1, tag2, bytes);
        return size > 0 ? size : 1;
    }

    /// <summary>
    /// Waits for the dongle's next frame; at most 4096 bytes are copied, numBytes tells the size.
    /// </summary>
    public static unsafe int RecvData(int timeout1, int timeout2, ref int tag1, ref int tag2, ref byte data, ref int numBytes)
    {
        // The timeout arguments are not used. Take blocks until the simulated dongle queues a
        // frame, so a call made when nothing is pending waits indefinitely.
        Dongle.Frame frame = Dongle.Instance.Outbox.Take();
        tag1 = frame.Tag1;
        tag2 = frame.Tag2;
        numBytes = frame.Data.Length;
        fixed (byte* target = &data)
        {
            for (int i = 0; i < frame.Data.Length && i < 4096; i++)
            {
                target[i] = frame.Data[i];
            }
        }
        return numBytes;
    }
}

namespace GalnoZo.MemoryModules
{
    /// <summary>
    /// What a test may do to the simulated earbuds: keep them from answering, or spoil their next
    /// answer with a frame out of order (they then send it again from the first frame), with
    /// another function, or by breaking it off after its first frame.
    /// </summary>
    public static class DongleSimulation
    {
        public static bool Silent;
        public static bool FrameOutOfOrder;
        public static bool WrongFunction;
        public static bool FirstFrameOnly;
    }

    internal class Dongle
    {
        public class Frame
        {
            public int Tag1;
            public int Tag2;
            public byte[] Data;
        }

        public static readonly Dongle Instance = new Dongle();

        public readonly BlockingCollection<Frame> Outbox = new BlockingCollection<Frame>();
        private readonly List<Earbuds> inRange = new List<Earbuds>
        {
            new Earbuds("A0B1C2000001", "Sample Earbuds One"),
            new Earbuds("A0B1C2000002", "Sample Earbuds One"),
            new Earbuds("A0B1C2000003", "Sample Earbuds Two"),
            new Earbuds("A0B1C2000004", "Other Headset")
        };
        private readonly List<byte> bigData = new List<byte>();
        private Earbuds connected;
        private Timer scan;

        private void Send(int tag1, int tag2, byte[] data)
        {
            Outbox.Add(new Frame { Tag1 = tag1, Tag2 = tag2, Data = data });
        }

        private Earbuds At(byte[] address)
        {
            string hex = string.Concat(address.Take(6).Select(b => b.ToString("X2")));
            return inRange.FirstOrDefault(e => e.Address == hex);
        }

        private void Link(Earbuds earbuds, bool up)
        {
            earbuds.SppOpen &= up;
            Console.WriteLine("Dongle: {0} {1}", earbuds.Address, up ? "connected" : "disconnected");
            Send(0x12, 0x01, earbuds.AddressBytes.Concat(new[] { (byte)(up ? 1 : 0), (byte)0 }).ToArray());
        }

        /// <summary>
        /// A frame from the host. Control requests (tag 0x10) get their reply at tag2 | 0x8000.
        /// </summary>
        public void Take(int tag1, int tag2, byte[] data)
        {
            lock (this)
            {
                if (tag1 == 0x01 && tag2 == 0x2E)
                {
                    TakeBigData(data);
                    return;
                }
                Earbuds earbuds = data.Length >= 6 ? At(data) : null;
                switch (tag2)
                {
                    case 0x01:
                        Console.WriteLine("Dongle: scanning");
                        scan = scan ?? new Timer(state => Announce(), null, 0, 150);
                        break;
                    case 0x02:
                    case 0x05:
                        if (scan != null)
                        {
                            scan.Dispose();
                            scan = null;
                        }
                        Console.WriteLine(tag2 == 0x02 ? "Dongle: scan stopped" : "Dongle: reset");
                        if (tag2 == 0x05 && connected != null)
                        {
                            Link(connected, false);
                            connected = null;
                        }
                        break;
                    case 0x03:
                        if (earbuds != null)
                        {
                            connected = earbuds;
                            Link(earbuds, true);
                        }
                        break;
                    case 0x04:
                        if (earbuds != null && earbuds == connected)
                        {
                            connected = null;
                            Link(earbuds, false);
                        }
                        break;
                    case 0x08:
                        if (earbuds != null && earbuds == connected)
                        {
                            earbuds.SppOpen = true;
                            Console.WriteLine("Dongle: data channel to {0} open", earbuds.Address);
                        }
                        break;
                }
                Send(tag1, tag2 | 0x8000, new byte[] { (byte)(earbuds == null && tag2 >= 0x03 && tag2 != 0x05 ? 1 : 0) });
            }
        }

        private void Announce()
        {
            foreach (Earbuds earbuds in inRange)
            {
                byte[] name = System.Text.Encoding.UTF8.GetBytes(earbuds.Name);
                Send(0x12, 0x03, earbuds.AddressBytes.Concat(new[] { (byte)name.Length }).Concat(name).ToArray());
            }
        }

        /// <summary>
        /// Gathers a command from its frames (each led by the 8-byte header) and sends the
        /// connected earbuds' answer back in frames of at most 448 bytes.
        /// </summary>
        private void TakeBigData(byte[] frame)
        {
            int index = frame[4];
            int count = frame[3];
            int length = frame[6] | frame[7] << 8;
            if (index == 1)
            {
                bigData.Clear();
            }
            bigData.AddRange(frame.Skip(8).Take(length));
            if (index != count || connected == null || !connected.SppOpen || DongleSimulation.Silent)
            {
                return;
            }
            byte[] reply = connected.Answer(bigData.ToArray());
            List<byte[]> frames = new List<byte[]>();
            int packs = Math.Max(1, (reply.Length + 447) / 448);
            for (int i = 0; i < packs; i++)
            {
                byte[] part = reply.Skip(i * 448).Take(448).ToArray();
                frames.Add(new byte[] { 0x5A, 0x5A, 0, (byte)packs, (byte)(i + 1), 0, (byte)part.Length, (byte)(part.Length >> 8) }.Concat(part).ToArray());
            }
            if (DongleSimulation.FrameOutOfOrder && frames.Count > 1)
            {
                DongleSimulation.FrameOutOfOrder = false;
                Console.WriteLine("Dongle: frame 2 of {0} lost, the earbuds send again", frames.Count);
                Send(0x01, 0x802E, frames[0]);
                Send(0x01, 0x802E, frames[2 % frames.Count]);
            }
            if (DongleSimulation.FirstFrameOnly && frames.Count > 1)
            {
                DongleSimulation.FirstFrameOnly = false;
                Console.WriteLine("Dongle: the answer breaks off after frame 1 of {0}", frames.Count);
                frames.RemoveRange(1, frames.Count - 1);
            }
            foreach (byte[] part in frames)
            {
                Send(0x01, 0x802E, part);
            }
        }
    }

    /// <summary>
    /// Simulated earbuds: the fitting of each ear and memory, a tone, usage statistics and a trial
    /// period; volume control and mute are only printed.
    /// </summary>
    internal class Earbuds
    {
        public readonly string Address;
        public readonly string Name;
        public bool SppOpen;
        private readonly Dictionary<string, JObject> fittings = new Dictionary<string, JObject>();
        private bool statisticsOn;
        private double statisticsSeconds;
        private DateTime statisticsSince;
        private int trialOnOff;
        private int trialLimit;
        private DateTime trialSince;

        public Earbuds(string address, string name)
        {
            Address = address;
            Name = name;
        }

        public byte[] AddressBytes
        {
            get { return Enumerable.Range(0, 6).Select(i => Convert.ToByte(Address.Substring(i * 2, 2), 16)).ToArray(); }
        }

        private void Say(string format, params object[] args)
        {
            Console.WriteLine("Earbuds " + Address + ": " + string.Format(format, args));
        }

        public byte[] Answer(byte[] command)
        {
            int function;
            byte status;
            string json;
            if (!EarbudCommand.TryRead(command, command.Length, out function, out status, out json))
            {
                Say("bad command");
                return EarbudCommand.Reply(0, 1, "Bad command");
            }
            string answer = Do(function, JObject.Parse(json));
            if (DongleSimulation.WrongFunction)
            {
                DongleSimulation.WrongFunction = false;
                function += 100;
            }
            return EarbudCommand.Reply(function, 0, answer);
        }

        private string Do(int function, JObject request)
        {
            string ear = (string)request["ear"];
            switch (function)
            {
                case EarbudCommand.WriteParam:
                    fittings[ear + request["memory"]] = (JObject)request["device"];
                    Say("memory {0} of the {1} ear stored, medium gains {2}", request["memory"], ear, request["device"]["Gain"]["Mid"].ToString(Formatting.None));
                    return "{}";
                case EarbudCommand.ReadParam:
                    JObject fitting;
                    fittings.TryGetValue(ear + request["memory"], out fitting);
                    Say("memory {0} of the {1} ear read{2}", request["memory"], ear, fitting == null ? ": empty" : "");
                    return new JObject { { "memory", request["memory"] }, { "device", fitting } }.ToString(Formatting.None);
                case EarbudCommand.FastDownload:
                    Say("trying memory {0} on the {1} ear", request["memory"], ear);
                    return "{}";
                case EarbudCommand.ToneStart:
                case EarbudCommand.ToneStop:
                    Say(function == EarbudCommand.ToneStart ? "tone test started" : "tone stopped");
                    return "{}";
                case EarbudCommand.TonePlay:
                    Say("tone {0} Hz at {1} dB on the {2} ear", request["frequency"], request["amplitude"], ear);
                    return "{}";
                case EarbudCommand.FeedbackInit:
                case EarbudCommand.FeedbackEnd:
                    Say(function == EarbudCommand.FeedbackInit ? "{0} ear muted for the feedback test" : "{0} ear unmuted", ear);
                    return "{}";
                case EarbudCommand.FeedbackStart:
                    return Feedback(ear, (int)request["memory"]);
                case EarbudCommand.Statistics:
                    return Statistics((int)request["option"], (int)request["memory"]);
                case EarbudCommand.TrialPeriod:
                    return Trial((int)request["option"], (int)request["onoff"], (int)request["time_limit_sec"]);
                case EarbudCommand.VolumeControl:
                    Say("volume control {0}", (bool)request["enable"] ? "on" : "off");
                    return "{}";
                case EarbudCommand.Mute:
                    Say(new[] { "both ears muted", "left ear muted", "right ear muted", "both ears unmuted" }[(int)request["option"]]);
                    return "{}";
            }
            throw new InvalidOperationException("Unknown function " + function);
        }

        /// <summary>
        /// The feedback path at the eight bands: the earpiece's leak rises with frequency and with
        /// the medium gain stored for that memory.
        /// </summary>
        private string Feedback(string ear, int memory)
        {
            JObject fitting;
            int[] gain = fittings.TryGetValue(ear + memory, out fitting) ? fitting["Gain"]["Mid"].ToObject<int[]>() : new int[8];
            double[] values = Enumerable.Range(0, 8).Select(i => Math.Round(-75 + 5 * i + 0.6 * gain[i], 1)).ToArray();
            Say("feedback path of the {0} ear in memory {1} measured", ear, memory);
            return new JObject { { "values", new JArray(values) } }.ToString(Formatting.None);
        }

        /// <summary>
        /// Usage counters run while statistics are on; the time splits into hearing, music, calls
        /// and prompts, and hearing into the stored memories.
        /// </summary>
        private string Statistics(int option, int memory)
        {
            double seconds = statisticsSeconds + (statisticsOn ? (DateTime.UtcNow - statisticsSince).TotalSeconds : 0);
            switch (option)
            {
                case 0:
                    statisticsSince = DateTime.UtcNow;
                    statisticsOn = true;
                    break;
                case 1:
                    statisticsSeconds = seconds;
                    statisticsOn = false;
                    break;
                case 3:
                    statisticsSeconds = 0;
                    statisticsSince = DateTime.UtcNow;
                    break;
            }
            Say("usage statistics {0}", new[] { "started", "stopped", "read", "cleared" }[option]);
            int total = (int)seconds;
            int modes = Math.Max(1, fittings.Keys.Select(k => k.Substring(1)).Distinct().Count());
            return JsonConvert.SerializeObject(new
            {
                memmode_num = modes,
                vol_num = 16,
                memmode_default = memory,
                vol_default = 8,
                userstat_onoff = statisticsOn ? 1 : 0,
                userstat_total_sec = total.ToString(),
                userstat_btmusic_sec = (total / 4).ToString(),
                userstat_btcall_sec = (total / 10).ToString(),
                userstat_prompt_sec = (total / 20).ToString(),
                userstat_hearing_sec = (total - total / 4 - total / 10 - total / 20).ToString(),
                userstat_hearingtype_sec = Enumerable.Range(0, modes).Select(i => new { model = "Memory " + (i + 1), proportion = 100 / modes + (i < 100 % modes ? 1 : 0) })
            });
        }

        private string Trial(int option, int onoff, int limit)
        {
            if (option != 1)
            {
                trialOnOff = option == 0 ? onoff : 0;
                trialLimit = option == 0 ? limit : 0;
                trialSince = DateTime.UtcNow;
            }
            Say("trial period {0}", new[] { "set to " + trialLimit + " s, " + (trialOnOff == 1 ? "on" : "off"), "read", "cleared" }[option]);
            int elapsed = trialOnOff == 1 ? (int)Math.Min(trialLimit, (DateTime.UtcNow - trialSince).TotalSeconds) : 0;
            return JsonConvert.SerializeObject(new { onoff = trialOnOff, time_limit_sec = trialLimit, time_elapsed_sec = elapsed });
        }
    }
}
