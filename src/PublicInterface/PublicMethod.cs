/*
 * Static helpers for a client program. Compress and Extract build and unpack an encrypted command
 * packet (TransPack), encrypting it with EncAlg under a random per-packet key that is masked with
 * the shared TransKey. SaveFileBytes, LoadFileBytes and VerifyFile write, read and hash-check one
 * encrypted file layout. Around these sit input checks for account, e-mail and password strings,
 * URL and HTML string trimming, BCD conversion, BinaryFormatter serialization, unmanaged memory
 * copies, message boxes and shell launching. TransKey is set once in the static constructor and
 * read by both packet methods, so they only interoperate while it stays unchanged.
 */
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
        /// <summary>
        /// Per-process mask XORed byte by byte with the random packet key. Only indexes 0 to 7 are
        /// read, and the TransmissonKey property hands out this same array.
        /// </summary>
        private static readonly byte[] TransKey;
        public static int ukeyHandle;

        /// <summary>
        /// Windows shell entry point used by OpenUrl to open a URL with its registered handler.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint="ShellExecute")]
        public static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, ShowCommands nShowCmd);

        static PublicMethod()
        {
            // Must yield at least 8 bytes, because Compress and Extract index it from 0 to 7.
            TransKey = Encoding.ASCII.GetBytes("TCRTSEC003");
            ukeyHandle = -1;
        }

        public PublicMethod()
        {
        }

        /// <summary>
        /// Compares length elements pairwise, starting at index1 in a1 and index2 in a2, and
        /// returns false at the first pair the predicate rejects. A length of 0 returns true
        /// without touching either array.
        /// </summary>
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

        /// <summary>
        /// Returns true when the account contains any listed character, so true means rejected. A
        /// null acnt throws.
        /// </summary>
        public static bool CheckAccountInvalidChar(string acnt)
        {
            char[] invalidChars = new char[] { '~', '`', '!', '#', '$', '%', '^', '&', '*', '(', ')', '+', '=', '{', '}', '[', ']', '|', '\\', ':', ';', '"', '\'', '<', '>', ',', '?', '/', ' ' };
            if (acnt.IndexOfAny(invalidChars) != -1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the same character set as the account check. Because '@' and '.' are absent from
        /// it, a normal address passes and returns false.
        /// </summary>
        public static bool CheckEmailInvalidChar(string mail)
        {
            char[] invalidChars = new char[] { '~', '`', '!', '#', '$', '%', '^', '&', '*', '(', ')', '+', '=', '{', '}', '[', ']', '|', '\\', ':', ';', '"', '\'', '<', '>', ',', '?', '/', ' ' };
            if (mail.IndexOfAny(invalidChars) != -1)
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

        /// <summary>
        /// Returns true when the password holds a backslash, either quote, comma, '?', '/' or a
        /// space. Other punctuation is allowed.
        /// </summary>
        public static bool CheckPasswordInvalidChar(string pwd)
        {
            char[] invalidChars = new char[] { '\\', '"', '\'', ',', '?', '/', ' ' };
            if (pwd.IndexOfAny(invalidChars) != -1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Splits a package from EncodeCipherPack. Bytes 4 to 11 are the key, and bytes 12 to
        /// Length-5 are the cipher; the 4 bytes at each end are ignored. Returns 1 if the package
        /// is shorter than 16 bytes, otherwise 0.
        /// </summary>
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

        /// <summary>
        /// Any deserialization failure is swallowed, so a null result can mean either bad data or a
        /// serialized null.
        /// </summary>
        public static object Deserialize(byte[] data)
        {
            object obj = null;
            BinaryFormatter formatter = new BinaryFormatter();
            try
            {
                obj = formatter.Deserialize(new MemoryStream(data));
            }
            catch (Exception)
            {
            }
            return obj;
        }

        public static object Deserialize(byte[] data, int index, int length)
        {
            object obj = null;
            BinaryFormatter formatter = new BinaryFormatter();
            try
            {
                obj = formatter.Deserialize(new MemoryStream(data, index, length));
            }
            catch (Exception)
            {
            }
            return obj;
        }

        /// <summary>
        /// Reads one packed BCD byte; for example, 0x59 gives 5*10+9 = 59. A nibble above 9, as in
        /// 0x5A, throws.
        /// </summary>
        public static int BcdToInt(byte b)
        {
            int high = b >> 4;
            int low = b & 15;
            if ((high > 9) || (low > 9))
            {
                throw new ArgumentOutOfRangeException();
            }
            return ((high * 10) + low);
        }

        /// <summary>
        /// Packs 0 to 99 into one BCD byte; for example, 47 gives (4&lt;&lt;4)|7 = 0x47. Larger
        /// values throw.
        /// </summary>
        public static byte IntToBcd(int n)
        {
            byte value = (byte) n;
            if ((value < 0) || (value > 0x63))
            {
                throw new ArgumentOutOfRangeException();
            }
            return Convert.ToByte(((value / 10) << 4) | (value % 10));
        }

        /// <summary>
        /// Builds the package layout [4 random][8 key][cipher][4 random], so the output is 16 bytes
        /// longer than the cipher. Returns 1 if the key is not 8 bytes and 2 if the cipher is not a
        /// multiple of 8, in which case cipherPackage stays null.
        /// </summary>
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
            byte[] random = new byte[8];
            new Random().NextBytes(random);
            Array.Copy(random, cipherPackage, 4);
            Array.Copy(key, 0, cipherPackage, 4, 8);
            Array.Copy(cipher, 0, cipherPackage, 12, cipher.Length);
            // The trailing filler reuses bytes 4 to 7 of the same random buffer whose first 4
            // bytes lead the package.
            Array.Copy(random, 4, cipherPackage, cipher.Length + 12, 4);
            return 0;
        }

        /// <summary>
        /// Reverses Compress. All field offsets are counted from the end of the decrypted text, so
        /// plain must have exactly the length Compress built. A package under 16 bytes throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static void Extract(byte[] cipherPackage, out byte[] plain, out TransPack pack)
        {
            byte[] cipher = null;
            byte[] key = null;
            if (DecodeCipherPack(cipherPackage, out key, out cipher) != 0)
            {
                throw new ArgumentOutOfRangeException("cipherPackage");
            }
            // Unmasks the stored key with TransKey to get the key Compress actually encrypted
            // with.
            for (int i = 0; i < 8; i++)
            {
                key[i] = (byte) (key[i] ^ TransKey[i]);
            }
            plain = EncAlg.Decrypt_Des(cipher, key);
            pack.Command = plain[0];
            // 0x89 = 137 = 1 command byte + 7 timestamp bytes + 1 flag byte + 128 signature bytes.
            // For a 140-byte plain, the argument is bytes 1 to 3, the timestamp is bytes 4 to 10,
            // the flag is byte 11, and the signature is bytes 12 to 139.
            pack.Argument = new byte[plain.Length - 0x89];
            Array.Copy(plain, 1, pack.Argument, 0, plain.Length - 0x89);
            byte[] timeStamp = new byte[7];
            Array.Copy(plain, plain.Length - 0x88, timeStamp, 0, 7);
            // The year comes from two BCD bytes, century and remainder, so 0x19 and 0x47 give
            // 1947. An invalid month or day makes the DateTime constructor throw.
            pack.TimeStamp = new DateTime((BcdToInt(timeStamp[0]) * 100) + BcdToInt(timeStamp[1]), BcdToInt(timeStamp[2]), BcdToInt(timeStamp[3]), BcdToInt(timeStamp[4]), BcdToInt(timeStamp[5]), BcdToInt(timeStamp[6]));
            // Only bit 0 of the flag byte is tested. The 128 trailing bytes are always present but
            // are copied out only when the bit is set.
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

        /// <summary>
        /// Returns everything after the first '@', or null when there is no '@' or it is the last
        /// character.
        /// </summary>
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

        /// <summary>
        /// Repeatedly removes the span from the first '&lt;' through the next '&gt;'.
        /// "a&lt;b&gt;c&lt;d" becomes "ac&lt;d", because a '&lt;' with no closing '&gt;' stops the
        /// loop and is kept.
        /// </summary>
        public static string RemoveHtmlTag(string str)
        {
            for (int index = str.IndexOf('<'); index != -1; index = str.IndexOf('<'))
            {
                int end = str.IndexOf('>', index);
                if (end == -1)
                {
                    break;
                }
                str = str.Remove(index, (end + 1) - index);
            }
            return str;
        }

        /// <summary>
        /// Copies count bytes from arr[index] into ptr. When ptr is zero, it first allocates count
        /// bytes with Marshal.AllocHGlobal, which the caller must release with Marshal.FreeHGlobal.
        /// A null arr or zero count leaves ptr untouched.
        /// </summary>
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
            IntPtr ptr = IntPtr.Zero;
            CopyArrayToIntPtr(arr, index, ref ptr, count);
            return ptr;
        }

        public static IntPtr CopyArrayToIntPtr(byte[] arr, int count)
        {
            IntPtr ptr = IntPtr.Zero;
            CopyArrayToIntPtr(arr, 0, ref ptr, count);
            return ptr;
        }

        /// <summary>
        /// arr must be non-null here, since its Length is read before the shared null check.
        /// </summary>
        public static IntPtr CopyArrayToIntPtr(byte[] arr)
        {
            IntPtr ptr = IntPtr.Zero;
            CopyArrayToIntPtr(arr, 0, ref ptr, arr.Length);
            return ptr;
        }

        /// <summary>
        /// Grows arr with Array.Resize, creating it when null, until it holds index+count bytes;
        /// existing bytes are kept. A zero ptr or zero count leaves arr unchanged.
        /// </summary>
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

        /// <summary>
        /// Returns null when ptr is zero or count is 0, because nothing is allocated in that case.
        /// </summary>
        public static byte[] CopyIntPtrToArray(IntPtr ptr, int count)
        {
            byte[] arr = null;
            CopyIntPtrToArray(ptr, ref arr, 0, count);
            return arr;
        }

        /// <summary>
        /// Checks the layout SaveFileBytes writes: the 16-byte MD5 of everything before the final
        /// 0xc0 (192) bytes must equal the first 16 of those bytes. Files shorter than 192 bytes
        /// make ComputeHash throw.
        /// </summary>
        public static bool VerifyFile(string file)
        {
            byte[] buffer = File.ReadAllBytes(file);
            byte[] hash = MD5.Create().ComputeHash(buffer, 0, buffer.Length - 0xc0);
            int hashIndex = buffer.Length - 0xc0;
            for (int i = 0; i < 0x10; i++)
            {
                if (buffer[hashIndex + i] != hash[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Takes the text after '@', or the whole string if there is none, and asks nslookup for MX
        /// records. Returns true as soon as an output line contains "mail exchanger", and false
        /// when the output ends without one.
        /// </summary>
        public static bool VerifyMailValidityByMx(string mail)
        {
            string domain = mail;
            int index = mail.IndexOf('@');
            if ((index != -1) && (index != (mail.Length - 1)))
            {
                domain = mail.Substring(index + 1);
            }
            // Limits the domain to letters, digits, dots and hyphens, starting with a letter or
            // digit, before it is appended to the cmd.exe command line.
            if (!Regex.IsMatch(domain, @"^[A-Za-z0-9][A-Za-z0-9.\-]*$"))
            {
                return false;
            }
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardInput = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.FileName = "cmd.exe";
            startInfo.CreateNoWindow = true;
            startInfo.Arguments = "/c nslookup -q=mx " + domain;
            using (Process process = Process.Start(startInfo))
            using (StreamReader standardOutput = process.StandardOutput)
            {
                string line = "";
                while ((line = standardOutput.ReadLine()) != null)
                {
                    if (line.IndexOf("mail exchanger") != -1)
                    {
                        return true;
                    }
                }
                return false;
            }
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

        /// <summary>
        /// Hand, Error and Stop share one enum value and get "Error". Exclamation and Warning share
        /// one and get "Warning". Question gets "Question", and every other icon gets "Info".
        /// </summary>
        public static DialogResult ShowMessageBox(IWin32Window handle, string text, MessageBoxIcon icon)
        {
            string caption;
            switch (icon)
            {
                case MessageBoxIcon.Question:
                    caption = "Question";
                    break;

                case MessageBoxIcon.Hand:
                    caption = "Error";
                    break;

                default:
                    if (icon == MessageBoxIcon.Exclamation)
                    {
                        caption = "Warning";
                    }
                    else
                    {
                        caption = "Info";
                    }
                    break;
            }
            return MessageBox.Show(handle, text, caption, MessageBoxButtons.OK, icon);
        }

        /// <summary>
        /// Builds the plain packet as command, argument, 7 BCD timestamp bytes, a flag byte and a
        /// 128-byte signature area. It encrypts this with a fresh key XORed with TransKey, but
        /// stores the unmasked key in the package.
        /// </summary>
        public static byte[] Compress(TransPack pack)
        {
            byte[] cipherPackage = null;
            byte[] key = new byte[8];
            EncAlg.GenRand(key);
            byte[] desKey = new byte[8];
            for (int i = 0; i < 8; i++)
            {
                desKey[i] = (byte) (key[i] ^ TransKey[i]);
            }
            // 9 = command + 7 timestamp + flag. The 0x80 signature area is reserved even without a
            // signature and stays zero, because Extract locates fields from the end.
            int length = 9;
            if (pack.Argument != null)
            {
                length += pack.Argument.Length;
            }
            length += 0x80;
            byte[] plain = new byte[length];
            plain[0] = pack.Command;
            int index = 1;
            if (pack.Argument != null)
            {
                Array.Copy(pack.Argument, 0, plain, 1, pack.Argument.Length);
                index += pack.Argument.Length;
            }
            // IntToBcd only accepts 0 to 99, so the year is split into century and remainder.
            // Month, day and time fields are already under 100.
            plain[index++] = IntToBcd(pack.TimeStamp.Year / 100);
            plain[index++] = IntToBcd(pack.TimeStamp.Year % 100);
            plain[index++] = IntToBcd(pack.TimeStamp.Month);
            plain[index++] = IntToBcd(pack.TimeStamp.Day);
            plain[index++] = IntToBcd(pack.TimeStamp.Hour);
            plain[index++] = IntToBcd(pack.TimeStamp.Minute);
            plain[index++] = IntToBcd(pack.TimeStamp.Second);
            // Signature must hold at least 128 bytes when HasSignature is set; only the first 128
            // are copied.
            if (pack.HasSignature)
            {
                plain[index++] = 1;
                Array.Copy(pack.Signature, 0, plain, index, 0x80);
            }
            else
            {
                plain[index++] = 0;
            }
            byte[] cipher = EncAlg.Encrypt_Des(plain, ref desKey);
            // The return code is not checked, so if the cipher is not a multiple of 8, or the key
            // is not 8 bytes, the method returns null.
            EncodeCipherPack(key, cipher, out cipherPackage);
            return cipherPackage;
        }

        /// <summary>
        /// Reads [count n][4n random][8-byte key][4-byte cipher length][cipher][16-byte MD5][176
        /// random]. It decrypts the cipher with the stored key. The MD5 is left to VerifyFile.
        /// </summary>
        public static byte[] LoadFileBytes(string path)
        {
            byte[] buffer = File.ReadAllBytes(path);
            int index = 0;
            EncryptedFileStruct encryptedFile = new EncryptedFileStruct {
                HeadRandomCount = buffer[index++]
            };
            // 0xcd = 205 = 1 + 8 + 4 + 192, the size of a file with an empty cipher, so this
            // guards the key and length reads.
            if (buffer.Length < ((encryptedFile.HeadRandomCount * 4) + 0xcd))
            {
                throw new Exception("解密失败,文件已损坏！");
            }
            index += encryptedFile.HeadRandomCount * 4;
            encryptedFile.Key = new byte[8];
            Array.Copy(buffer, index, encryptedFile.Key, 0, 8);
            index += 8;
            encryptedFile.CipherLength = Hx_Convert.ByteArrayToInt(buffer, index);
            index += 4;
            // The declared cipher length plus header plus the 192-byte trailer must match the file
            // size exactly. For example, n=2 with a 16-byte cipher requires 229 bytes.
            if (((encryptedFile.CipherLength + index) + 0xc0) != buffer.Length)
            {
                throw new Exception("解密失败,文件已损坏！");
            }
            encryptedFile.Cipher = new byte[encryptedFile.CipherLength];
            Array.Copy(buffer, index, encryptedFile.Cipher, 0, encryptedFile.CipherLength);
            index += encryptedFile.CipherLength;
            byte[] plain = EncAlg.Decrypt_Des(encryptedFile.Cipher, encryptedFile.Key);
            if (plain == null)
            {
                throw new Exception("解密失败,可能授权文件已损坏！");
            }
            return plain;
        }

        /// <summary>
        /// Text is stored as UTF-16 little-endian, matching SaveFileText.
        /// </summary>
        public static string LoadFileText(string path)
        {
            byte[] bytes = LoadFileBytes(path);
            return Encoding.Unicode.GetString(bytes);
        }

        /// <summary>
        /// Writes the layout LoadFileBytes reads. The MD5 covers every byte from the count through
        /// the cipher, and it is placed directly before the 176 random trailing bytes.
        /// </summary>
        public static void SaveFileBytes(string path, byte[] data)
        {
            EncryptedFileStruct encryptedFile = new EncryptedFileStruct();
            Random random = new Random();
            // Random.Next excludes its upper bound, so the head holds 1 to 15 groups of 4 random
            // bytes.
            encryptedFile.HeadRandomCount = Convert.ToByte(random.Next(1, 0x10));
            encryptedFile.HeadRandom = new byte[encryptedFile.HeadRandomCount * 4];
            random.NextBytes(encryptedFile.HeadRandom);
            encryptedFile.Key = null;
            // Key starts null and must be assigned by Encrypt_Des through ref, since 8 bytes are
            // copied from it below.
            encryptedFile.Cipher = EncAlg.Encrypt_Des(data, ref encryptedFile.Key);
            encryptedFile.CipherLength = encryptedFile.Cipher.Length;
            encryptedFile.EndRandom = new byte[0xb0];
            random.NextBytes(encryptedFile.EndRandom);
            // 1 count + 4n head + 8 key + 4 length + cipher + 16 MD5 + 176 tail. With n=2 and a
            // 16-byte cipher this is 229.
            int length = (((((1 + encryptedFile.HeadRandom.Length) + 8) + 4) + encryptedFile.CipherLength) + 0x10) + 0xb0;
            byte[] buffer = new byte[length];
            int index = 0;
            buffer[index++] = encryptedFile.HeadRandomCount;
            Array.Copy(encryptedFile.HeadRandom, 0, buffer, index, encryptedFile.HeadRandom.Length);
            index += encryptedFile.HeadRandom.Length;
            Array.Copy(encryptedFile.Key, 0, buffer, index, 8);
            index += 8;
            // Byte order comes from Hx_Convert and must match Hx_Convert.ByteArrayToInt in
            // LoadFileBytes.
            byte[] lengthBytes = Hx_Convert.IntToByteArray(encryptedFile.CipherLength);
            Array.Copy(lengthBytes, 0, buffer, index, 4);
            index += 4;
            Array.Copy(encryptedFile.Cipher, 0, buffer, index, encryptedFile.CipherLength);
            index += encryptedFile.CipherLength;
            byte[] hash = MD5.Create().ComputeHash(buffer, 0, index);
            Array.Copy(hash, 0, buffer, index, 0x10);
            index += 0x10;
            Array.Copy(encryptedFile.EndRandom, 0, buffer, index, 0xb0);
            File.WriteAllBytes(path, buffer);
        }

        public static void SaveFileText(string path, string text)
        {
            byte[] bytes = Encoding.Unicode.GetBytes(text);
            SaveFileBytes(path, bytes);
        }

        /// <summary>
        /// Opens the URL with its registered handler without activating the window. Exceptions are
        /// written to the console instead of propagating.
        /// </summary>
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

        /// <summary>
        /// Returns null if BinaryFormatter throws, for example on a type not marked serializable.
        /// ToArray still works after the stream is closed.
        /// </summary>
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

        /// <summary>
        /// Returns the static array itself, so writing through it changes the mask Compress and
        /// Extract use.
        /// </summary>
        public static byte[] TransmissonKey
        {
            get
            {
                return TransKey;
            }
        }

        /// <summary>
        /// Predicate for ArrayCompare. T is contravariant, so a comparer written for a base type
        /// can be used for derived element types.
        /// </summary>
        public delegate bool CompareT<in T>(T v1, T v2);
    }
}
