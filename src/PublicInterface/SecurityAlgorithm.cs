/*
 * Exposes static helpers for random bytes, MD5, single and triple DES encryption and decryption,
 * and RSA signature checks, most of which hand the work to exported functions of a native library
 * through P/Invoke. Each managed wrapper validates the requested slice, copies it into unmanaged
 * memory from Marshal.AllocHGlobal, calls the native function and frees that memory before
 * returning. The cipher wrappers call the native function twice: once with no output buffer to
 * learn the output length, then again with a buffer of that size. A nonzero native status makes a
 * wrapper return null, or false for RSA verification.
 */
using System;
using System.Runtime.InteropServices;

namespace PublicInterface
{
    public class EncAlg
    {
        /// <summary>
        /// Every extern below binds to this library with stdcall and ANSI marshalling; it is loaded
        /// on the first native call, so a missing library surfaces then rather than at startup.
        /// </summary>
        const string SecurityAlgorithmDllPath = "algdll.dll";

        [DllImport(SecurityAlgorithmDllPath, EntryPoint = "Alg_GenRand", CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.StdCall)]
        private static extern uint GenRand(IntPtr pbRand);

        [DllImport(SecurityAlgorithmDllPath, EntryPoint = "Alg_ComputeMd5", CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.StdCall)]
        private static extern uint ComputeMd5(IntPtr pData, uint dwDataLen, [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)] byte[] md5);

        /// <summary>
        /// Called first with a null pCipher and a length of 0 to get the needed size back through
        /// pdwCipherLen, then with a buffer of that size.
        /// </summary>
        [DllImport(SecurityAlgorithmDllPath, EntryPoint = "Alg_DesEncrypt", CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.StdCall)]
        private static extern uint DesEncrypt(IntPtr pPlain, uint dwPlainLen, [MarshalAs(UnmanagedType.LPArray, SizeConst = 8)] byte[] pKey, IntPtr pCipher, ref uint pdwCipherLen);

        [DllImport(SecurityAlgorithmDllPath, EntryPoint = "Alg_DesDecrypt", CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.StdCall)]
        private static extern uint DesDecrypt(IntPtr pCipher, uint dwCipherLen, [MarshalAs(UnmanagedType.LPArray, SizeConst = 8)] byte[] pKey, IntPtr pPlain, ref uint pdwPlainLen);

        [DllImport(SecurityAlgorithmDllPath, EntryPoint = "Alg_3DesEncrypt", CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.StdCall)]
        private static extern uint _3DesEncrypt(IntPtr pPlain, uint dwPlainLen, [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)] byte[] pKey, IntPtr pCipher, ref uint pdwCipherLen);

        /// <summary>
        /// Unlike the other cipher externs, the length is a raw pointer, so Decrypt_3Des manages a
        /// 4-byte unmanaged cell for it.
        /// </summary>
        [DllImport(SecurityAlgorithmDllPath, EntryPoint = "Alg_3DesDecrypt", CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.StdCall)]
        private static extern uint _3DesDecrypt(IntPtr pCipher, uint dwCipherLen, [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)] byte[] pKey, IntPtr pPlain, IntPtr pdwPlainLen);

        /// <summary>
        /// Writes a 4-byte MAC computed from the source and random buffers with an 8-byte key;
        /// _3DesMac takes the same arguments with a 16-byte key.
        /// </summary>
        [DllImport(SecurityAlgorithmDllPath, EntryPoint = "Alg_DesMac", CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.StdCall)]
        private static extern uint DesMac(IntPtr pSrc, uint dwSrcLen, IntPtr pRandom, uint dwRandLen, [MarshalAs(UnmanagedType.LPArray, SizeConst = 8)] byte[] pKey, [MarshalAs(UnmanagedType.LPArray, SizeConst = 4)] byte[] pMac);

        [DllImport(SecurityAlgorithmDllPath, EntryPoint = "Alg_3DesMac", CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.StdCall)]
        private static extern uint _3DesMac(IntPtr pSrc, uint dwSrcLen, IntPtr pRandom, uint dwRandLen, [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)] byte[] pKey, [MarshalAs(UnmanagedType.LPArray, SizeConst = 4)] byte[] pMac);


        /// <summary>
        /// Single-block forms: 8 bytes in and 8 bytes out, with an 8-byte key here and a 16-byte
        /// key in the 3DES pair.
        /// </summary>
        [DllImport(SecurityAlgorithmDllPath, EntryPoint = "Alg_DesBasicEncrypt", CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.StdCall)]
        private static extern uint DesBasicEncrypt([MarshalAs(UnmanagedType.LPArray, SizeConst = 8)] byte[] pbPlainText, [MarshalAs(UnmanagedType.LPArray, SizeConst = 8)] byte[] pbKey,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 8)] byte[] pbCypherText);

        [DllImport(SecurityAlgorithmDllPath, EntryPoint = "Alg_DesBasicDecrypt", CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.StdCall)]
        private static extern uint DesBasicDecrypt([MarshalAs(UnmanagedType.LPArray, SizeConst = 8)] byte[] pbCypherText, [MarshalAs(UnmanagedType.LPArray, SizeConst = 8)] byte[] pbKey,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 8)] byte[] pbPlainText);

        [DllImport(SecurityAlgorithmDllPath, EntryPoint = "Alg_3DesBasicEncrypt", CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.StdCall)]
        private static extern uint _3DesBasicEncrypt([MarshalAs(UnmanagedType.LPArray, SizeConst = 8)] byte[] pbPlainText, [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)] byte[] pbKey,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 8)] byte[] pbCypherText);

        [DllImport(SecurityAlgorithmDllPath, EntryPoint = "Alg_3DesBasicDecrypt", CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.StdCall)]
        private static extern uint _3DesBasicDecrypt([MarshalAs(UnmanagedType.LPArray, SizeConst = 8)] byte[] pbCypherText, [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)] byte[] pbKey,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 8)] byte[] pbPlainText);


        /// <summary>
        /// The RSA externs take the key size in bits and fixed 128-byte key and signature arrays;
        /// 1024 bits is 128 bytes.
        /// </summary>
        [DllImport(SecurityAlgorithmDllPath, EntryPoint = "Alg_RsaSign", CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.StdCall)]
        private static extern uint RsaSign(IntPtr pbData, uint dwDataLen, uint dwBits,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 128)] byte[] pbPrivateKey,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 128)] byte[] pbSignature);

        [DllImport(SecurityAlgorithmDllPath, EntryPoint = "Alg_RsaVerify", CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.StdCall)]
        private static extern uint RsaVerify(IntPtr pbData, uint dwDataLen, uint dwBits,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 128)] byte[] pbPublicKey,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 128)] byte[] pbSignature);


        //生成随机数
        public static void GenRand(byte[] rand)
        {
            // Throws on null; an empty array is accepted and left as it is.
            if (rand == null)
            {
                throw new ArgumentNullException();
            }

            // Uses the managed RNG, not the native Alg_GenRand; random key generation in
            // Encrypt_Des and Encrypt_3Des goes through this method.
            using (System.Security.Cryptography.RNGCryptoServiceProvider rd = new System.Security.Cryptography.RNGCryptoServiceProvider())
            {
                rd.GetBytes(rand);
            }
            return;
        }

        public static byte[] ComputeMd5(byte[] data)
        {
            return ComputeMd5(data, 0, data.Length);
        }

        public static byte[] ComputeMd5(byte[] data, int index, int count)
        { 
            // Accepts only slices inside the array: for a length of 10, index 4 with count 6
            // passes and count 7 throws.
            if (index < 0 || (index + count) > data.Length)
            {
                throw new System.IndexOutOfRangeException();
            }
 
            byte[] md5 = new byte[16];
            // Copies the whole array, not just the slice, so the pointer can simply be offset by
            // index below.
            IntPtr plain = Marshal.AllocHGlobal(data.Length);
            Marshal.Copy(data, 0, plain, data.Length);

            // plain + index points at the slice, so index 4 with count 6 hashes bytes 4 to 9; a
            // nonzero status frees the buffer and yields null.
            if (ComputeMd5(plain + index, (uint)count, md5) != 0)
            {
                Marshal.FreeHGlobal(plain);
                return null;
            }
            Marshal.FreeHGlobal(plain);
            return md5;
        }

        public static byte[] Encrypt_Des(byte[] plain, ref byte[] key)
        {
            return Encrypt_Des(plain, 0, plain.Length, ref key);
        }

        public static byte[] Encrypt_Des(byte[] plain, int index, int count, ref byte[] key)
        {
            if (index < 0 || (index + count) > plain.Length)
            {
                throw new IndexOutOfRangeException();
            }

            // A null key is replaced by 8 random bytes and handed back through ref, so the caller
            // must keep it to decrypt.
            if (key == null)
            {
                key = new byte[8];
                EncAlg.GenRand(key);
            }

            IntPtr d = Marshal.AllocHGlobal(count);
            Marshal.Copy(plain, index, d, count);

            uint cipherLen = 0;
            IntPtr cipher = IntPtr.Zero;

            // Sizing call with no output buffer and cipherLen 0 in; its status is ignored and only
            // the length written back is used.
            DesEncrypt(d, (uint)count, key, cipher, ref cipherLen);

            // Sized from the length the sizing call reported.
            cipher = Marshal.AllocHGlobal((int)cipherLen);

            // Real call; cipherLen comes back as the bytes written, which sets the size of the
            // returned array, and both buffers are freed on either path.
            if (DesEncrypt(d, (uint)count, key, cipher, ref cipherLen) != 0)
            {
                Marshal.FreeHGlobal(d);
                Marshal.FreeHGlobal(cipher);
                return null;
            }

            byte[] cipherData = new byte[cipherLen];
            Marshal.Copy(cipher, cipherData, 0, (int)cipherLen);

            Marshal.FreeHGlobal(d);
            Marshal.FreeHGlobal(cipher);

            return cipherData;
        }

        public static byte[] Decrypt_Des(byte[] cipher, byte[] key)
        {
            return Decrypt_Des(cipher, 0, cipher.Length, key);
        }

        /// <summary>
        /// Same two-call sizing as Encrypt_Des, but the key is required and passed to the native
        /// side as given.
        /// </summary>
        public static byte[] Decrypt_Des(byte[] cipher, int index, int count, byte[] key)
        {
            if (index < 0 || (index + count) > cipher.Length)
            {
                throw new IndexOutOfRangeException();
            }

            IntPtr c = Marshal.AllocHGlobal(count);
            Marshal.Copy(cipher, index, c, count);

            uint plainLen = 0;
            IntPtr plain = IntPtr.Zero;

            // Sizing call; only the length written to plainLen is used.
            DesDecrypt(c, (uint)count, key, plain, ref plainLen);

            plain = Marshal.AllocHGlobal((int)plainLen);

            // A nonzero status frees both buffers and returns null.
            if (DesDecrypt(c, (uint)count, key, plain, ref plainLen) != 0)
            {
                Marshal.FreeHGlobal(plain);
                Marshal.FreeHGlobal(c);
                return null;
            }

            byte[] plainData = new byte[plainLen];
            Marshal.Copy(plain, plainData, 0, (int)plainLen);

            Marshal.FreeHGlobal(plain);
            Marshal.FreeHGlobal(c);

            return plainData;
        }

        public static byte[] Encrypt_3Des(byte[] plain, ref byte[] key)
        {
            return Encrypt_3Des(plain, 0, plain.Length, ref key);
        }

        public static byte[] Encrypt_3Des(byte[] plain, int index, int count, ref byte[] key)
        {
            if (index < 0 || (index + count) > plain.Length)
            {
                throw new IndexOutOfRangeException();
            }

            // Same as Encrypt_Des, except a null key becomes 16 random bytes, matching the 16-byte
            // key the 3DES externs take.
            if (key == null)
            {
                key = new byte[16];
                EncAlg.GenRand(key);
            }

            IntPtr d = Marshal.AllocHGlobal(count);
            Marshal.Copy(plain, index, d, count);

            uint cipherLen = 0;
            IntPtr cipher = IntPtr.Zero;

            _3DesEncrypt(d, (uint)count, key, cipher, ref cipherLen);

            cipher = Marshal.AllocHGlobal((int)cipherLen);

            if (_3DesEncrypt(d, (uint)count, key, cipher, ref cipherLen) != 0)
            {
                Marshal.FreeHGlobal(d);
                Marshal.FreeHGlobal(cipher);
                return null;
            }

            byte[] cipherData = new byte[cipherLen];
            Marshal.Copy(cipher, cipherData, 0, (int)cipherLen);

            Marshal.FreeHGlobal(d);
            Marshal.FreeHGlobal(cipher);

            return cipherData;
        }

        public static byte[] Decrypt_3Des(byte[] cipher, byte[] key)
        {
            return Decrypt_3Des(cipher, 0, cipher.Length, key);
        }

        public static byte[] Decrypt_3Des(byte[] cipher, int index, int count, byte[] key)
        {
            if (index < 0 || (index + count) > cipher.Length)
            {
                throw new IndexOutOfRangeException();
            }

            IntPtr c = Marshal.AllocHGlobal(count);
            Marshal.Copy(cipher, index, c, count);

            int plainLen = 0;
            IntPtr plain = IntPtr.Zero;
            // The length travels through an unmanaged 4-byte cell, zeroed so the sizing call
            // starts from 0 as in the other wrappers.
            IntPtr pPlainLen = Marshal.AllocHGlobal(4);
            Marshal.WriteInt32(pPlainLen, 0);

            _3DesDecrypt(c, (uint)count, key, plain, pPlainLen);
            // Read after the sizing call to size the output buffer.
            plainLen = Marshal.ReadInt32(pPlainLen);
            plain = Marshal.AllocHGlobal(plainLen);

            // A nonzero status frees all three unmanaged buffers and returns null.
            if (_3DesDecrypt(c, (uint)count, key, plain, pPlainLen) != 0)
            {
                Marshal.FreeHGlobal(plain);
                Marshal.FreeHGlobal(c);
                Marshal.FreeHGlobal(pPlainLen);
                return null;
            }

            // plainLen is the value read after the sizing call; the cell is not read again after
            // the second call.
            byte[] plainData = new byte[plainLen];
            Marshal.Copy(plain, plainData, 0, plainLen);

            Marshal.FreeHGlobal(plain);
            Marshal.FreeHGlobal(c);
            Marshal.FreeHGlobal(pPlainLen);

            return plainData;
        }

        #region RSA

        public static bool RsaVerifySignature(byte[] oriData, byte[] pubKey, byte[] signature)
        {
            return RsaVerifySignature(oriData, 0, oriData.Length, pubKey, signature);
        }

        public static bool RsaVerifySignature(byte[] oriData, int index, int count, byte[] pubKey, byte[] signature)
        {
            if (index < 0 || (index + count) > oriData.Length)
            {
                throw new IndexOutOfRangeException();
            }

            // Both must be exactly 128 bytes, the size the native verifier takes for a 1024-bit
            // key; anything else throws ArgumentOutOfRangeException.
            if (pubKey.Length != 128 || signature.Length != 128)
            {
                throw new ArgumentOutOfRangeException();
            }


            IntPtr pData = Marshal.AllocHGlobal(count);
            Marshal.Copy(oriData, index, pData, count);

            // The key size is fixed at 1024 bits.
            uint result = EncAlg.RsaVerify(pData, (uint)count, 1024, pubKey, signature);
            Marshal.FreeHGlobal(pData);

            // Only a status of 0 counts as a valid signature; every other value returns false.
            if (result != 0)
            {
                return false;
            }

            return true;
        }
        #endregion
    }
}
