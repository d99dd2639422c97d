using System;
using System.Text;

namespace HX_Base
{
    /// <summary>
    /// conversions between integers, byte arrays and hex strings
    /// </summary>
    public static class Hx_Convert
    {
        #region Public function
        /// <summary>
        /// read 4 bytes at index, most significant first, as IntToByteArray writes them
        /// </summary>
        public static int ByteArrayToInt(byte[] data, int index)
        {
            return (data[index] << 24) | (data[index + 1] << 16) | (data[index + 2] << 8) | data[index + 3];
        }

        /// <summary>
        /// read the first 4 bytes, least significant first when littleEndian is true
        /// </summary>
        public static int ByteArrayToInt(byte[] data, bool littleEndian)
        {
            if (!littleEndian)
            {
                return ByteArrayToInt(data, 0);
            }
            return data[0] | (data[1] << 8) | (data[2] << 16) | (data[3] << 24);
        }

        /// <summary>
        /// 4 bytes, most significant first
        /// </summary>
        public static byte[] IntToByteArray(int value)
        {
            return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        /// <summary>
        /// "0A1B" gives { 0x0A, 0x1B }
        /// </summary>
        public static byte[] HexStringToBytes(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        /// <summary>
        /// upper-case hex digits; an empty string for null
        /// </summary>
        public static string BytesToHexString(byte[] data)
        {
            return data == null ? string.Empty : BytesToHexString(data, 0, data.Length);
        }

        /// <summary>
        /// upper-case hex digits of count bytes from index
        /// </summary>
        public static string BytesToHexString(byte[] data, int index, int count)
        {
            StringBuilder hex = new StringBuilder(count * 2);
            for (int i = index; i < index + count; i++)
            {
                hex.Append(data[i].ToString("X2"));
            }
            return hex.ToString();
        }
        #endregion
    }
}
