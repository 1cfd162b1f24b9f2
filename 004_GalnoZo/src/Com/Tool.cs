using System;
using System.Runtime.InteropServices;
using System.Text;

namespace GalnoZo.Com
{
    /// <summary>
    /// Conversions of database values, request values and device frames. The To* methods never
    /// throw: a null, DBNull or unparsable value gives the default.
    /// </summary>
    public static class Tool
    {
        public static int ToInt(object value, int defaultValue = 0)
        {
            int result;
            return value != null && int.TryParse(value.ToString().Trim(), out result) ? result : defaultValue;
        }

        public static int? ToIntNullAble(object value)
        {
            int result;
            return value != null && int.TryParse(value.ToString().Trim(), out result) ? result : (int?)null;
        }

        public static double ToDouble(object value, double defaultValue = 0)
        {
            double result;
            return value != null && double.TryParse(value.ToString().Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        public static string ToTrimString(object value)
        {
            return value == null ? string.Empty : value.ToString().Trim();
        }

        public static byte ToByte(object value)
        {
            return (byte)ToInt(value);
        }

        public static short ToShort(object value)
        {
            return (short)ToInt(value);
        }

        /// <summary>
        /// The structure's bytes as it lies in memory (its StructLayout decides the packing).
        /// </summary>
        public static byte[] StructToBytes(object structure)
        {
            int size = Marshal.SizeOf(structure);
            byte[] bytes = new byte[size];
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(structure, buffer, false);
                Marshal.Copy(buffer, bytes, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            return bytes;
        }

        /// <summary>
        /// The structure read from the start of the bytes; null when there are too few.
        /// </summary>
        public static object BytesToStruct(byte[] bytes, Type type)
        {
            int size = Marshal.SizeOf(type);
            if (bytes == null || bytes.Length < size)
            {
                return null;
            }
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(bytes, 0, buffer, size);
                return Marshal.PtrToStructure(buffer, type);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// UTF-8 text, ending at the first zero byte.
        /// </summary>
        public static string BytesToString(byte[] bytes)
        {
            string text = Encoding.UTF8.GetString(bytes);
            int end = text.IndexOf('\0');
            return end < 0 ? text : text.Substring(0, end);
        }

        /// <summary>
        /// "0A1B2C" gives { 0x0A, 0x1B, 0x2C }.
        /// </summary>
        public static byte[] HexStringToByteArray(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }
    }
}
