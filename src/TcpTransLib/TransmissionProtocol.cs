using System;
using System.Collections.Generic;
using HX_Base;

namespace TcpTransLib
{
    /// <summary>
    /// frames on the wire: a 4-byte length, most significant byte first, then the package
    /// </summary>
    public static class TransmissionProtocol
    {
        #region Public function
        /// <summary>
        /// frame one package for the wire
        /// </summary>
        public static void Pack(byte[] data, ref List<byte[]> frames)
        {
            byte[] frame = new byte[data.Length + 4];
            Array.Copy(Hx_Convert.IntToByteArray(data.Length), frame, 4);
            Array.Copy(data, 0, frame, 4, data.Length);
            frames = new List<byte[]> { frame };
        }

        /// <summary>
        /// take every complete frame's package out of the buffer, move the unfinished
        /// rest to its front and set validLength to the rest's length
        /// </summary>
        public static void Unpack(byte[] buffer, ref int validLength, ref List<byte[]> frames)
        {
            frames = new List<byte[]>();
            int pos = 0;
            while (validLength - pos >= 4)
            {
                int length = Hx_Convert.ByteArrayToInt(buffer, pos);
                if (length < 0 || length > validLength - pos - 4)
                {
                    break;
                }
                byte[] package = new byte[length];
                Array.Copy(buffer, pos + 4, package, 0, length);
                frames.Add(package);
                pos += length + 4;
            }
            Array.Copy(buffer, pos, buffer, 0, validLength - pos);
            validLength -= pos;
        }
        #endregion
    }
}
