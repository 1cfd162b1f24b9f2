// Part of the stand-in for the Bluetooth dongle and the fitting library (see Transfer.cs and
// MemoryModule.cs). It is not the vendor's code: this is the one command format that the fitting
// library and the simulated earbuds agree on.
using System;
using System.Linq;
using System.Text;

namespace GalnoZo.MemoryModules
{
    /// <summary>
    /// A command to the earbuds is [0xA5][function, 2 bytes][length, 2 bytes][JSON payload][sum];
    /// their reply is [0x5A][function, 2 bytes][status][length, 2 bytes][JSON payload][sum]. Numbers
    /// are little-endian, the sum is the low byte of the sum of all bytes before it, and a status
    /// other than 0 carries the error text as payload.
    /// </summary>
    public static class EarbudCommand
    {
        public const byte CommandMagic = 0xA5;
        public const byte ReplyMagic = 0x5A;

        // The functions of the fitting library; the ones from WriteParam on travel to the earbuds.
        public const int PluginProduct = 1;
        public const int FittingCalculation = 2;
        public const int WriteParam = 3;
        public const int ReadParam = 4;
        public const int FastDownload = 5;
        public const int ToneStart = 6;
        public const int TonePlay = 7;
        public const int ToneStop = 8;
        public const int FeedbackInit = 9;
        public const int FeedbackStart = 10;
        public const int FeedbackEnd = 11;
        public const int Statistics = 12;
        public const int TrialPeriod = 13;
        public const int VolumeControl = 14;
        public const int Mute = 15;

        public static byte[] Command(int function, string json)
        {
            return Frame(new[] { CommandMagic, (byte)function, (byte)(function >> 8) }, json);
        }

        public static byte[] Reply(int function, byte status, string json)
        {
            return Frame(new[] { ReplyMagic, (byte)function, (byte)(function >> 8), status }, json);
        }

        private static byte[] Frame(byte[] head, string json)
        {
            byte[] payload = Encoding.UTF8.GetBytes(json);
            byte[] frame = head.Concat(new[] { (byte)payload.Length, (byte)(payload.Length >> 8) }).Concat(payload).ToArray();
            return frame.Concat(new[] { Sum(frame, frame.Length) }).ToArray();
        }

        private static byte Sum(byte[] bytes, int count)
        {
            return (byte)bytes.Take(count).Sum(b => b);
        }

        /// <summary>
        /// The function, status (0 for a command) and payload of a frame; false when its magic,
        /// length or sum is wrong.
        /// </summary>
        public static bool TryRead(byte[] frame, int count, out int function, out byte status, out string json)
        {
            function = 0;
            status = 0;
            json = null;
            bool reply = count > 0 && frame[0] == ReplyMagic;
            int head = reply ? 6 : 5;
            if (count < head + 1 || (frame[0] != CommandMagic && !reply))
            {
                return false;
            }
            int length = frame[head - 2] | frame[head - 1] << 8;
            if (count != head + length + 1 || frame[count - 1] != Sum(frame, count - 1))
            {
                return false;
            }
            function = frame[1] | frame[2] << 8;
            status = reply ? frame[3] : (byte)0;
            json = Encoding.UTF8.GetString(frame, head, length);
            return true;
        }
    }
}
