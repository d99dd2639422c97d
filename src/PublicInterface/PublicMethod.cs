namespace PublicInterface
{
    using HX_Base;
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.IO;
    using System.Net.Sockets;
    using System.Runtime.InteropServices;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;

    public class PublicMethod
    {
        private static readonly byte[] TransKey;
        public static int ukeyHandle;

        [DllImport("shell32.dll", EntryPoint="ShellExecute")]
        public static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, ShowCommands nShowCmd);

        static PublicMethod()
        {
            TransKey = Encoding.ASCII.GetBytes("TCRTSEC003");
            ukeyHandle = -1;
        }

        public PublicMethod()
        {
        }

        public static bool ArrayCompare<T>(T[] a1, int index1, T[] a2, int index2, int length, CompareT<T> Predicate)
        {
            for (int i = 0; i < length; i++)
            {
                if (!Predicate(a1[index1 + i], a2[index2 + i]))
                {
                    return false;
                }
            }
            return true;
        }

        public static bool CheckAccountInvalidChar(string acnt)
        {
            char[] chArray = new char[] { '~', '`', '!', '#', '$', '%', '^', '&', '*', '(', ')', '+', '=', '{', '}', '[', ']', '|', '\\', ':', ';', '"', '\'', '<', '>', ',', '?', '/', ' ' };
            if (acnt.IndexOfAny(chArray) != -1)
            {
                return true;
            }
            return false;
        }

        public static bool CheckEmailInvalidChar(string mail)
        {
            char[] chArray = new char[] { '~', '`', '!', '#', '$', '%', '^', '&', '*', '(', ')', '+', '=', '{', '}', '[', ']', '|', '\\', ':', ';', '"', '\'', '<', '>', ',', '?', '/', ' ' };
            if (mail.IndexOfAny(chArray) != -1)
            {
                return true;
            }
            return false;
        }

        public static bool CheckMailString(string mail)
        {
            if (mail.Length < 5)
            {
                return false;
            }
            int startIndex = mail.IndexOf('@');
            if ((startIndex == -1) || (startIndex == 0))
            {
                return false;
            }
            startIndex = mail.IndexOf('.', startIndex);
            if ((startIndex == -1) || (startIndex == (mail.Length - 1)))
            {
                return false;
            }
            return true;
        }

        public static bool CheckPasswordInvalidChar(string pwd)
        {
            char[] chArray = new char[] { '\\', '"', '\'', ',', '?', '/', ' ' };
            if (pwd.IndexOfAny(chArray) != -1)
            {
                return true;
            }
            return false;
        }

        private static int DecodeCipherPack(byte[] cipherPackage, out byte[] key, out byte[] cipher)
        {
            key = null;
            cipher = null;
            if (cipherPackage.Length < 0x10)
            {
                return 1;
            }
            key = new byte[8];
            cipher = new byte[cipherPackage.Length - 0x10];
            Array.Copy(cipherPackage, 4, key, 0, 8);
            Array.Copy(cipherPackage, 12, cipher, 0, cipherPackage.Length - 0x10);
            return 0;
        }

        public static object Deserialize(byte[] data)
        {
            object obj2 = null;
            BinaryFormatter formatter = new BinaryFormatter();
            try
            {
                obj2 = formatter.Deserialize(new MemoryStream(data));
            }
            catch (Exception)
            {
            }
            return obj2;
        }

        public static object Deserialize(byte[] data, int index, int length)
        {
            object obj2 = null;
            BinaryFormatter formatter = new BinaryFormatter();
            try
            {
                obj2 = formatter.Deserialize(new MemoryStream(data, index, length));
            }
            catch (Exception)
            {
            }
            return obj2;
        }

        public static int BcdToInt(byte b)
        {
            int num = b >> 4;
            int num2 = b & 15;
            if ((num > 10) || (num2 > 10))
            {
                throw new ArgumentOutOfRangeException();
            }
            return ((num * 10) + num2);
        }

        public static byte IntToBcd(int n)
        {
            byte num = (byte) n;
            if ((num < 0) || (num > 0x63))
            {
                throw new ArgumentOutOfRangeException();
            }
            return Convert.ToByte((int) (((num / 10) << 4) | (num % 10)));
        }

        private static int EncodeCipherPack(byte[] key, byte[] cipher, out byte[] cipherPackage)
        {
            cipherPackage = null;
            if (key.Length != 8)
            {
                return 1;
            }
            if ((cipher.Length % 8) != 0)
            {
                return 2;
            }
            cipherPackage = new byte[cipher.Length + 0x10];
            byte[] buffer = new byte[8];
            new Random().NextBytes(buffer);
            Array.Copy(buffer, cipherPackage, 4);
            Array.Copy(key, 0, cipherPackage, 4, 8);
            Array.Copy(cipher, 0, cipherPackage, 12, cipher.Length);
            Array.Copy(buffer, 4, cipherPackage, cipher.Length + 12, 4);
            return 0;
        }

        public static void Extract(byte[] cipherPackage, out byte[] plain, out TransPack pack)
        {
            byte[] dstArray = null;
            byte[] src = null;
            if (DecodeCipherPack(cipherPackage, out src, out dstArray) != 0)
            {
                throw new ArgumentOutOfRangeException("cipherPackage");
            }
            for (int i = 0; i < 8; i++)
            {
                src[i] = (byte) (src[i] ^ TransKey[i]);
            }
            plain = EncAlg.Decrypt_Des(dstArray, src);
            pack.Command = plain[0];
            pack.Argument = new byte[plain.Length - 0x89];
            Array.Copy(plain, 1, pack.Argument, 0, plain.Length - 0x89);
            byte[] buffer3 = new byte[7];
            Array.Copy(plain, plain.Length - 0x88, buffer3, 0, 7);
            pack.TimeStamp = new DateTime((BcdToInt(buffer3[0]) * 100) + BcdToInt(buffer3[1]), BcdToInt(buffer3[2]), BcdToInt(buffer3[3]), BcdToInt(buffer3[4]), BcdToInt(buffer3[5]), BcdToInt(buffer3[6]));
            if ((plain[plain.Length - 0x81] & 1) == 1)
            {
                pack.HasSignature = true;
                pack.Signature = new byte[0x80];
                Array.Copy(plain, plain.Length - 0x80, pack.Signature, 0, 0x80);
            }
            else
            {
                pack.HasSignature = false;
                pack.Signature = null;
            }
        }

        public static string GetMailDomain(string mail)
        {
            int index = mail.IndexOf('@');
            if ((index == -1) || (index == (mail.Length - 1)))
            {
                return null;
            }
            return mail.Substring(index + 1);
        }

        public static string GetTopDomain(string url)
        {
            int startIndex = url.IndexOf("http://", 0, url.Length, StringComparison.CurrentCultureIgnoreCase);
            int index = -1;
            if (startIndex != -1)
            {
                index = url.IndexOf('/', startIndex + 7);
                if (index != -1)
                {
                    url = url.Substring(startIndex, (index - startIndex) + 1);
                }
                else
                {
                    url = url.Substring(startIndex, url.Length - startIndex);
                }
            }
            else
            {
                startIndex = url.IndexOf("https://", 0, url.Length, StringComparison.CurrentCultureIgnoreCase);
                if (startIndex != -1)
                {
                    index = url.IndexOf('/', startIndex + 8);
                    if (index != -1)
                    {
                        url = url.Substring(startIndex, (index - startIndex) + 1);
                    }
                    else
                    {
                        url = url.Substring(startIndex, url.Length - startIndex);
                    }
                }
            }
            return url;
        }

        public static string RemoveHtmlTag(string str)
        {
            for (int index = str.IndexOf('<'); index != -1; index = str.IndexOf('<'))
            {
                int num2 = str.IndexOf('>', index);
                if (num2 == -1)
                {
                    break;
                }
                str = str.Remove(index, (num2 + 1) - index);
            }
            return str;
        }

        public static void CopyArrayToIntPtr(byte[] arr, int index, ref IntPtr ptr, int count)
        {
            if ((arr != null) && (count != 0))
            {
                if (arr.Length < count)
                {
                    throw new ArgumentOutOfRangeException();
                }
                if (ptr == IntPtr.Zero)
                {
                    ptr = Marshal.AllocHGlobal(count);
                }
                Marshal.Copy(arr, index, ptr, count);
            }
        }

        public static IntPtr CopyArrayToIntPtr(byte[] arr, int index, int count)
        {
            IntPtr zero = IntPtr.Zero;
            CopyArrayToIntPtr(arr, index, ref zero, count);
            return zero;
        }

        public static IntPtr CopyArrayToIntPtr(byte[] arr, int count)
        {
            IntPtr zero = IntPtr.Zero;
            CopyArrayToIntPtr(arr, 0, ref zero, count);
            return zero;
        }

        public static IntPtr CopyArrayToIntPtr(byte[] arr)
        {
            IntPtr zero = IntPtr.Zero;
            CopyArrayToIntPtr(arr, 0, ref zero, arr.Length);
            return zero;
        }

        public static void CopyIntPtrToArray(IntPtr ptr, ref byte[] arr, int index, int count)
        {
            if ((ptr == IntPtr.Zero) || (count == 0))
            {
                return;
            }
            if ((arr == null) || (arr.Length < (index + count)))
            {
                Array.Resize<byte>(ref arr, index + count);
            }
            Marshal.Copy(ptr, arr, index, count);
        }

        public static byte[] CopyIntPtrToArray(IntPtr ptr, int count)
        {
            byte[] arr = null;
            CopyIntPtrToArray(ptr, ref arr, 0, count);
            return arr;
        }

        public static bool VerifyFile(string file)
        {
            byte[] buffer = File.ReadAllBytes(file);
            byte[] hash = MD5.Create().ComputeHash(buffer, 0, buffer.Length - 0xc0);
            int num = buffer.Length - 0xc0;
            for (int i = 0; i < 0x10; i++)
            {
                if (buffer[num + i] != hash[i])
                {
                    return false;
                }
            }
            return true;
        }

        public static bool VerifyMailValidityByMx(string mail)
        {
            string str = mail;
            int index = mail.IndexOf('@');
            if ((index != -1) && (index != (mail.Length - 1)))
            {
                str = mail.Substring(index + 1);
            }
            if (!Regex.IsMatch(str, @"^[A-Za-z0-9][A-Za-z0-9.\-]*$"))
            {
                return false;
            }
            ProcessStartInfo info1 = new ProcessStartInfo();
            info1.UseShellExecute = false;
            info1.RedirectStandardInput = true;
            info1.RedirectStandardOutput = true;
            info1.FileName = "cmd.exe";
            info1.CreateNoWindow = true;
            info1.Arguments = "/c nslookup -q=mx " + str;
            Process process = Process.Start(info1);
            StreamReader standardOutput = process.StandardOutput;
            string str2 = "";
            while ((str2 = standardOutput.ReadLine()) != null)
            {
                if (str2.IndexOf("mail exchanger") != -1)
                {
                    return true;
                }
            }
            return false;
        }

        public static DialogResult ShowMessageBox(string text)
        {
            return ShowMessageBox(null, text);
        }

        public static DialogResult ShowMessageBox(IWin32Window handle, string text)
        {
            return MessageBox.Show(handle, text, "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static DialogResult ShowMessageBox(IWin32Window handle, string title, string text)
        {
            return MessageBox.Show(handle, text, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static DialogResult ShowMessageBox(IWin32Window handle, string text, MessageBoxIcon icon)
        {
            string caption;
            MessageBoxIcon icon2 = icon;
            switch (icon2)
            {
                case MessageBoxIcon.Question:
                    caption = "Question";
                    break;

                case MessageBoxIcon.Hand:
                    caption = "Error";
                    break;

                default:
                    if (icon2 == MessageBoxIcon.Exclamation)
                    {
                        caption = "Warning";
                    }
                    else
                    {
                        caption = "Info";
                    }
                    break;
            }
            return MessageBox.Show(handle, text, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static byte[] Compress(TransPack pack)
        {
            byte[] cipherPackage = null;
            byte[] buffer = new byte[8];
            EncAlg.GenRand(buffer);
            byte[] buffer2 = new byte[8];
            for (int i = 0; i < 8; i++)
            {
                buffer2[i] = (byte) (buffer[i] ^ TransKey[i]);
            }
            int length = 9;
            if (pack.Argument != null)
            {
                length += pack.Argument.Length;
            }
            length += 0x80;
            byte[] src = new byte[length];
            src[0] = pack.Command;
            int dstIndex = 1;
            if (pack.Argument != null)
            {
                Array.Copy(pack.Argument, 0, src, 1, pack.Argument.Length);
                dstIndex += pack.Argument.Length;
            }
            src[dstIndex++] = IntToBcd(pack.TimeStamp.Year / 100);
            src[dstIndex++] = IntToBcd(pack.TimeStamp.Year % 100);
            src[dstIndex++] = IntToBcd(pack.TimeStamp.Month);
            src[dstIndex++] = IntToBcd(pack.TimeStamp.Day);
            src[dstIndex++] = IntToBcd(pack.TimeStamp.Hour);
            src[dstIndex++] = IntToBcd(pack.TimeStamp.Minute);
            src[dstIndex++] = IntToBcd(pack.TimeStamp.Second);
            if (pack.HasSignature)
            {
                src[dstIndex++] = 1;
                Array.Copy(pack.Signature, 0, src, dstIndex, 0x80);
            }
            else
            {
                src[dstIndex++] = 0;
            }
            byte[] dst = EncAlg.Encrypt_Des(src, ref buffer2);
            EncodeCipherPack(buffer, dst, out cipherPackage);
            return cipherPackage;
        }

        public static byte[] LoadFileBytes(string path)
        {
            byte[] buffer = File.ReadAllBytes(path);
            int index = 0;
            EncryptedFileStruct struct2 = new EncryptedFileStruct {
                HeadRandomCount = buffer[index++]
            };
            if (buffer.Length < ((struct2.HeadRandomCount * 4) + 0xcd))
            {
                throw new Exception("解密失败,文件已损坏！");
            }
            index += struct2.HeadRandomCount * 4;
            struct2.Key = new byte[8];
            Array.Copy(buffer, index, struct2.Key, 0, 8);
            index += 8;
            struct2.CipherLength = HX_Base.Hx_Convert.ByteArrayToInt(buffer, index);
            index += 4;
            if (((struct2.CipherLength + index) + 0xc0) != buffer.Length)
            {
                throw new Exception("解密失败,文件已损坏！");
            }
            struct2.Cipher = new byte[struct2.CipherLength];
            Array.Copy(buffer, index, struct2.Cipher, 0, struct2.CipherLength);
            index += struct2.CipherLength;
            byte[] sourceArray = EncAlg.Decrypt_Des(struct2.Cipher, struct2.Key);
            if (sourceArray == null)
            {
                throw new Exception("解密失败,可能授权文件已损坏！");
            }
            return sourceArray;
        }

        public static string LoadFileText(string path)
        {
            byte[] bytes = LoadFileBytes(path);
            return Encoding.Unicode.GetString(bytes);
        }

        public static void SaveFileBytes(string path, byte[] data)
        {
            EncryptedFileStruct struct2 = new EncryptedFileStruct();
            Random random = new Random();
            struct2.HeadRandomCount = Convert.ToByte(random.Next(1, 0x10));
            struct2.HeadRandom = new byte[struct2.HeadRandomCount * 4];
            random.NextBytes(struct2.HeadRandom);
            struct2.Key = null;
            struct2.Cipher = EncAlg.Encrypt_Des(data, ref struct2.Key);
            struct2.CipherLength = struct2.Cipher.Length;
            struct2.EndRandom = new byte[0xb0];
            random.NextBytes(struct2.EndRandom);
            int length = (((((1 + struct2.HeadRandom.Length) + 8) + 4) + struct2.CipherLength) + 0x10) + 0xb0;
            byte[] destinationArray = new byte[length];
            int index = 0;
            destinationArray[index++] = struct2.HeadRandomCount;
            Array.Copy(struct2.HeadRandom, 0, destinationArray, index, struct2.HeadRandom.Length);
            index += struct2.HeadRandom.Length;
            Array.Copy(struct2.Key, 0, destinationArray, index, 8);
            index += 8;
            byte[] lengthBytes = HX_Base.Hx_Convert.IntToByteArray(struct2.CipherLength);
            Array.Copy(lengthBytes, 0, destinationArray, index, 4);
            index += 4;
            Array.Copy(struct2.Cipher, 0, destinationArray, index, struct2.CipherLength);
            index += struct2.CipherLength;
            byte[] hash = MD5.Create().ComputeHash(destinationArray, 0, index);
            Array.Copy(hash, 0, destinationArray, index, 0x10);
            index += 0x10;
            Array.Copy(struct2.EndRandom, 0, destinationArray, index, 0xb0);
            File.WriteAllBytes(path, destinationArray);
        }

        public static void SaveFileText(string path, string text)
        {
            byte[] bytes = Encoding.Unicode.GetBytes(text);
            SaveFileBytes(path, bytes);
        }

        public static void OpenUrl(string sUrl)
        {
            try
            {
                ShellExecute(IntPtr.Zero, "Open", sUrl, "", "", ShowCommands.SW_SHOWNOACTIVATE);
            }
            catch (Exception exception)
            {
                Console.WriteLine("open URL {0} failed {1}", sUrl, exception);
            }
        }

        public static byte[] Serialize(object obj)
        {
            byte[] buffer = null;
            try
            {
                BinaryFormatter formatter = new BinaryFormatter();
                MemoryStream stream = new MemoryStream();
                formatter.Serialize(stream, obj);
                stream.Close();
                buffer = stream.ToArray();
            }
            catch (Exception)
            {
                buffer = null;
            }
            return buffer;
        }

        public static byte[] TransmissonKey
        {
            get
            {
                return TransKey;
            }
        }

        public delegate bool CompareT<in T>(T v1, T v2);
    }
}
