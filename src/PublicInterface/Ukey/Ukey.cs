/*
 * Wraps a native USB key library, representing each device as a Ukey that holds only an integer
 * handle, which every instance method passes to the matching native export. FindFirst and FindAll
 * create instances. Callers then Open the device with a PIN before changing PINs, generating
 * random bytes or key pairs, signing, verifying, or reading and writing the two data areas. Each
 * wrapper copies bytes through buffers from Marshal.AllocHGlobal and turns a nonzero native status
 * into a typed exception through ThrowException. The static constructor registers one native
 * insert/remove callback, which raises the static UkeyDeviceChanged event with a new Ukey for each
 * notification.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace PublicInterface
{
	public class Ukey
	{
		private const string UkeyDllPath = "ukey.dll";
		protected const int ERROR_UKEY_BASE = 0;
		/// <summary>
		/// Native handle from FindFirst, FindAll or a device notification; the equality operators
		/// compare only this value.
		/// </summary>
		protected int ukeyHandle;

		/// <summary>
		/// Handler list behind UkeyDeviceChanged, shared by the whole type and replaced only
		/// through compare-exchange in the event accessors.
		/// </summary>
		private static UkeyDeviceChangedHandler deviceChangedHandlers;

		/// <summary>
		/// Preset to -1 before registration; the finalizer does not unregister while it still holds
		/// -1.
		/// </summary>
		private static int hNotify;

		/// <summary>
		/// Holds the delegate handed to native code in a static field, so the garbage collector
		/// does not reclaim it while the library can still call through its function pointer.
		/// </summary>
		private static UMUkeyDeviceChangedHandler notifyCallback;

		// for RegisterDeviceNotify
		public delegate void UMUkeyDeviceChangedHandler([MarshalAs(UnmanagedType.Bool)] bool bInsert, int hKey);

		/// <summary>
		/// Subscriber-facing form of the notification, in which the raw integer handle has already
		/// been wrapped in a Ukey.
		/// </summary>
		public delegate void UkeyDeviceChangedHandler([MarshalAs(UnmanagedType.Bool)] bool bInsert, Ukey hKey);

		[DllImport("ukey.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "Ukey_RegisterDeviceNotify")]
		private static extern uint RegisterDeviceNotify([MarshalAs(UnmanagedType.FunctionPtr)] UMUkeyDeviceChangedHandler fpUkeyDevChange, out int hNotify);

		[DllImport("ukey.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "Ukey_UnregisterDeviceNotify")]
		private static extern uint UnregisterDeviceNotify(int hNotify);

		/// <summary>
		/// Lock-free accessors: each reads the current list, builds a combined or reduced delegate,
		/// and retries when CompareExchange shows another thread replaced the list in between, so
		/// concurrent subscribes and unsubscribes are not lost.
		/// </summary>
		public static event UkeyDeviceChangedHandler UkeyDeviceChanged
		{
			add
			{
				UkeyDeviceChangedHandler current;
				UkeyDeviceChangedHandler ukeyDeviceChangedHandler = Ukey.deviceChangedHandlers;
				do
				{
					current = ukeyDeviceChangedHandler;
					UkeyDeviceChangedHandler combined = (UkeyDeviceChangedHandler)Delegate.Combine(current, value);
					ukeyDeviceChangedHandler = Interlocked.CompareExchange(ref Ukey.deviceChangedHandlers, combined, current);
				} while (ukeyDeviceChangedHandler != current);
			}
			remove
			{
				UkeyDeviceChangedHandler current;
				UkeyDeviceChangedHandler ukeyDeviceChangedHandler = Ukey.deviceChangedHandlers;
				do
				{
					current = ukeyDeviceChangedHandler;
					// Removing a handler that is not subscribed leaves the list unchanged;
					// removing the last one yields null, which UkeyDeviceChangedEvent treats as
					// having no subscribers.
					UkeyDeviceChangedHandler remaining = (UkeyDeviceChangedHandler)Delegate.Remove(current, value);
					ukeyDeviceChangedHandler = Interlocked.CompareExchange(ref Ukey.deviceChangedHandlers, remaining, current);
				} while (ukeyDeviceChangedHandler != current);
			}
		}

		/// <summary>
		/// Runs once, before the type is first used, so the native notification is registered as
		/// soon as any Ukey member is touched.
		/// </summary>
		static Ukey()
		{
			Ukey.hNotify = -1;
			Ukey.notifyCallback = new UMUkeyDeviceChangedHandler(Ukey.UkeyDeviceChangedEvent);
			RegisterDeviceNotify(Ukey.notifyCallback, out Ukey.hNotify);
		}

		/// <summary>
		/// Unregisters the shared notification only during process shutdown or application domain
		/// unload, because all instances share one static registration; an ordinary collection of
		/// one instance leaves the registration in place.
		/// </summary>
		~Ukey()
		{
			if (Ukey.hNotify != -1 && (Environment.HasShutdownStarted || AppDomain.CurrentDomain.IsFinalizingForUnload()))
			{
				UnregisterDeviceNotify(Ukey.hNotify);
			}
		}

		/// <summary>
		/// Private, so instances come only from FindFirst, FindAll and device notifications.
		/// </summary>
		private Ukey(int ukeyHandle)
		{
			this.ukeyHandle = ukeyHandle;
		}

		/// <summary>
		/// Compares handle values, so two separately created objects for the same handle are equal.
		/// The object casts avoid recursing into this operator. Two nulls give true, and exactly
		/// one null gives false.
		/// </summary>
		public static bool operator ==(Ukey c1, Ukey c2)
		{
			if ((object)c1 == null && (object)c2 == null)
			{
				return true;
			}
			if (((object)c1 == null && (object)c2 != null) || ((object)c1 != null && (object)c2 == null))
			{
				return false;
			}
			return c1.ukeyHandle == c2.ukeyHandle;
		}

		public static bool operator !=(Ukey c1, Ukey c2)
		{
			return !(c1 == c2);
		}

		/// <summary>
		/// Called from native code. It copies the handler list into a local first, so an
		/// unsubscribe between the null check and the call cannot lead to invoking null. With no
		/// subscribers, no Ukey is created.
		/// </summary>
		private static void UkeyDeviceChangedEvent(bool bInsert, int hKey)
		{
			UkeyDeviceChangedHandler handlers = Ukey.deviceChangedHandlers;
			if (handlers != null)
			{
				Ukey u = new Ukey(hKey);
				handlers(bInsert, u);
			}
		}

		[DllImport("ukey.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "Ukey_FindFirst")]
		private static extern uint FindFirst(out int pUkeyHandle);

		/// <summary>
		/// ThrowException raises the mapped exception for a failure code; the generic throw after
		/// it is reached only for codes that ThrowException does not map.
		/// </summary>
		public static Ukey FindFirst()
		{
			int ukeyHandle = -1;
			uint num = Ukey.FindFirst(out ukeyHandle);
			if (num != 0)
			{
				Ukey.ThrowException(num);
				throw new Exception("It's impossible.");
			}
			return new Ukey(ukeyHandle);
		}

		[DllImport("ukey.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "Ukey_FindAll")]
		private static extern uint FindAll(IntPtr pUkeyHandleList, out uint pdwHandleCount);

		/// <summary>
		/// The native call fills a 64-byte buffer with consecutive 4-byte handles and reports their
		/// number in count. Handle i is read at offset 4 × i and converted with
		/// HX_Base.Hx_Convert.ByteArrayToInt; for example, a count of 3 reads offsets 0, 4 and 8.
		/// The buffer is freed before throwing on error, and otherwise in the finally block.
		/// </summary>
		public static Ukey[] FindAll()
		{
			uint count = 16;
			IntPtr intPtr = Marshal.AllocHGlobal(64);
			uint errorCode = Ukey.FindAll(intPtr, out count);
			if (errorCode != 0)
			{
				Marshal.FreeHGlobal(intPtr);
				Ukey.ThrowException(errorCode);
				throw new Exception("It's impossible.");
			}
			Ukey[] array = null;
			try
			{
				array = new Ukey[count];
				for (int i = 0; i < count; i++)
				{
					byte[] pArray = PublicMethod.CopyIntPtrToArray(intPtr + 4 * i, 4);
					int ukeyHandle = HX_Base.Hx_Convert.ByteArrayToInt(pArray, true);
					array[i] = new Ukey(ukeyHandle);
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				Marshal.FreeHGlobal(intPtr);
			}
			return array;
		}

		[DllImport("ukey.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "Ukey_Open")]
		private static extern uint Open(int hKey, [MarshalAs(UnmanagedType.LPStr)] string szPin, out int remain);

		/// <summary>
		/// Returns true on success; any nonzero status ends in an exception, so false is never
		/// returned.
		/// </summary>
		public bool Open(string szPin, out int remain)
		{
			uint num = Ukey.Open(this.ukeyHandle, szPin, out remain);
			if (num != 0)
			{
				Ukey.ThrowException(num);
				throw new Exception("It's impossible.");
			}
			return true;
		}

		[DllImport("ukey.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "Ukey_Close")]
		private static extern void Close(int hKey);

		/// <summary>
		/// Has no status to check and only passes the handle to the library.
		/// </summary>
		public void Close()
		{
			Ukey.Close(this.ukeyHandle);
		}

		[DllImport("ukey.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "Ukey_ChangePin")]
		private static extern uint ChangePin(int hKey, [MarshalAs(UnmanagedType.LPStr)] string szOldPin, [MarshalAs(UnmanagedType.LPStr)] string szNewPin, out int remain);

		/// <summary>
		/// Same status handling as Open, with both PINs marshalled as ANSI strings; codes 4 and 5
		/// surface as NewPinTooShortException and NewPinTooLongException.
		/// </summary>
		public bool ChangePin(string szOldPin, string szNewPin, out int remain)
		{
			uint num = Ukey.ChangePin(this.ukeyHandle, szOldPin, szNewPin, out remain);
			if (num != 0)
			{
				Ukey.ThrowException(num);
				throw new Exception("It's impossible.");
			}
			return true;
		}

		[DllImport("ukey.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "Ukey_ReloadPin")]
		private static extern uint ReloadPin(int hKey, [MarshalAs(UnmanagedType.LPStr)] string szPin, out int remain);

		public bool ReloadPin(string szPin, out int remain)
		{
			// Same pattern as Open, with a single PIN.
			uint num = Ukey.ReloadPin(this.ukeyHandle, szPin, out remain);
			if (num != 0)
			{
				Ukey.ThrowException(num);
				throw new Exception("It's impossible.");
			}
			return true;
		}

		[DllImport("ukey.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "Ukey_GenRand")]
		private static extern uint GenRand(int hKey, IntPtr pbRand);

		// 8 字节随机数
		public byte[] GenRand()
		{
			// The result is always the 8 bytes copied from this buffer, which is freed on both the
			// success and failure paths.
			IntPtr intPtr = Marshal.AllocHGlobal(8);
			uint num = Ukey.GenRand(this.ukeyHandle, intPtr);
			byte[] result = null;
			if (num != 0)
			{
				Marshal.FreeHGlobal(intPtr);
				Ukey.ThrowException(num);
				throw new Exception("It's impossible.");
			}
			result = PublicMethod.CopyIntPtrToArray(intPtr, 8);
			Marshal.FreeHGlobal(intPtr);
			return result;
		}

		[DllImport("ukey.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "Ukey_GenPairKey")]
		private static extern uint GenPairKey(int hKey, IntPtr pbPubKey);

		// 产生非对称加密密钥
		public byte[] GenPairKey()
		{
			byte[] result = null;
			// Fixed 128-byte output buffer; exactly 128 bytes are copied out of it.
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			uint num = Ukey.GenPairKey(this.ukeyHandle, intPtr);
			if (num != 0)
			{
				Marshal.FreeHGlobal(intPtr);
				Ukey.ThrowException(num);
				throw new Exception("It's impossible.");
			}
			result = PublicMethod.CopyIntPtrToArray(intPtr, 128);
			Marshal.FreeHGlobal(intPtr);
			// Reverses the copied bytes, so the returned array holds the native output's last byte
			// first.
			Array.Reverse(result);
			return result;
		}

		[DllImport("ukey.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "Ukey_Signature")]
		private static extern uint Signature(int hKey, IntPtr pbData, uint dwDataLen, IntPtr pbSignature);

		/// <summary>
		/// Copies count bytes from pbData, starting at index, into unmanaged memory and signs them.
		/// The 128-byte signature is written into pbSignature at indexSign through the ref
		/// parameter. Only a null pbData is checked here; Marshal.Copy throws for an out-of-range
		/// index or count before the native call.
		/// </summary>
		public void Signature(byte[] pbData, int index, int count, ref byte[] pbSignature, int indexSign)
		{
			if (pbData == null)
			{
				throw new ArgumentNullException();
			}
			IntPtr intPtr = Marshal.AllocHGlobal(count);
			Marshal.Copy(pbData, index, intPtr, count);
			IntPtr intPtr2 = Marshal.AllocHGlobal(128);
			uint num = Ukey.Signature(this.ukeyHandle, intPtr, (uint)count, intPtr2);
			if (num == 0)
			{
				PublicMethod.CopyIntPtrToArray(intPtr2, ref pbSignature, indexSign, 128);
				Marshal.FreeHGlobal(intPtr);
				Marshal.FreeHGlobal(intPtr2);
				return;
			}
			Marshal.FreeHGlobal(intPtr);
			Marshal.FreeHGlobal(intPtr2);
			Ukey.ThrowException(num);
			throw new Exception("It's impossible.");
		}

		/// <summary>
		/// Signs the whole array, starting with a null result array, and returns whatever array the
		/// ref copy leaves in it. A null pbData fails on pbData.Length before the overload's null
		/// check is reached.
		/// </summary>
		public byte[] Signature(byte[] pbData)
		{
			byte[] result = null;
			this.Signature(pbData, 0, pbData.Length, ref result, 0);
			return result;
		}

		[DllImport("ukey.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "Ukey_Verify")]
		private static extern uint Verify(int hKey, IntPtr pbData, uint dwDataLen, IntPtr pbSignature);

		/// <summary>
		/// Status 12, the code ThrowException maps to UkeyVerifyFailedException, returns false
		/// instead of throwing, so a mismatched signature gives false while other errors still
		/// throw. The signature is always read as 128 bytes from signIndex, and both buffers are
		/// freed before the status is examined.
		/// </summary>
		public bool Verify(byte[] pbData, int dataIndex, int dwDataLen, byte[] pbSignature, int signIndex)
		{
			IntPtr intPtr = PublicMethod.CopyArrayToIntPtr(pbData, dataIndex, dwDataLen);
			IntPtr intPtr2 = PublicMethod.CopyArrayToIntPtr(pbSignature, signIndex, 128);
			uint num = Ukey.Verify(this.ukeyHandle, intPtr, (uint)dwDataLen, intPtr2);
			Marshal.FreeHGlobal(intPtr);
			Marshal.FreeHGlobal(intPtr2);
			if (num != 0)
			{
				if (num != 12)
				{
					Ukey.ThrowException(num);
					throw new Exception("It's impossible.");
				}
				return false;
			}
			return true;
		}

		public bool Verify(byte[] pbData, byte[] pbSignature)
		{
			return this.Verify(pbData, 0, pbData.Length, pbSignature, 0);
		}

		[DllImport("ukey.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "Ukey_Encrypt")]
		private static extern uint Encrypt(int hKey, IntPtr pbPlain, uint dwPlainLen, IntPtr pbCipher, ref uint pdwCipherLen);

		[DllImport("ukey.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "Ukey_Decrypt")]
		private static extern uint Decrypt(int hKey, IntPtr pbCipher, uint pdwCipherLen, IntPtr pbPlain, ref uint pdwPlainLen);

		#region 读写UKEY工作区 用于绑定UKEY 不相关

		[DllImport("ukey.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "Ukey_WriteSystemInfo")]
		private static extern uint WriteSystemInfo(int hKey, uint dwOffset, IntPtr pbData, uint dwDataLen);

		/// <summary>
		/// 写数据到UKEY
		/// </summary>
		/// <param name="dwFileOffset">偏移</param>
		/// <param name="pbData">数据</param>
		/// <param name="index">偏移</param>
		/// <param name="dwDataLen">写入长度</param>
		/// <returns></returns>
		public bool WriteSystemInfo(int dwFileOffset, byte[] pbData, int index, int dwDataLen)
		{
			//每128写一次
			int round = dwDataLen % 128 == 0 ? dwDataLen / 128 - 1 : dwDataLen / 128; //需要循环的次数
			// Writes in 128-byte chunks: the loop writes round full chunks, then a final call
			// writes the rest. When the length is an exact multiple of 128, round is one less so
			// the last full chunk goes through the final call. For example, 300 bytes gives round
			// 2 and writes 128, 128, then 44 bytes; 256 gives round 1 and writes 128, then 128; 0
			// gives round -1 and makes only a zero-length write.
			int i = 0;
			uint num = 0;
			int lenTemp = 0;
			// Copies only dwDataLen bytes, starting at index, from pbData.
			IntPtr intptr = PublicMethod.CopyArrayToIntPtr(pbData, index, dwDataLen);
			for (; i < round; i++)
			{
				// The device offset and the source pointer advance together, so chunk k lands at
				// dwFileOffset + 128·k.
				num = Ukey.WriteSystemInfo(this.ukeyHandle, (uint)(dwFileOffset + lenTemp), intptr + lenTemp, 128);
				if (num != 0)
				{
					Marshal.FreeHGlobal(intptr);
					Ukey.ThrowException(num);
					throw new Exception("It's impossible.");
				}
				lenTemp = lenTemp + 128;
			}
			num = Ukey.WriteSystemInfo(this.ukeyHandle, (uint)(dwFileOffset + lenTemp), intptr + lenTemp, (uint)(dwDataLen - lenTemp));
			if (num != 0)
			{
				Marshal.FreeHGlobal(intptr);
				Ukey.ThrowException(num);
				throw new Exception("It's impossible.");
			}
			Marshal.FreeHGlobal(intptr);
			return true;
		}

		[DllImport("ukey.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "Ukey_ReadSystemInfo")]  //读：dwOffset:偏移量 128的整数倍
		public static extern uint ReadSystemInfo(int hKey, uint dwOffset, IntPtr pbData, ref uint pdwDataLen);

		/// <summary>
		/// 从UKEY读数据，offset需是128的整数倍
		/// </summary>
		/// <param name="data">数据</param>
		/// <param name="index">写入到目的地安排索引</param>
		/// <param name="offset">偏移 需是128的整数倍</param>
		/// <param name="count">读取长度</param>
		/// <returns></returns>
		public int ReadSystemInfo(byte[] data, int index, int offset, int count)
		{
			// Rejects a destination too small for count bytes at index before allocating. length
			// goes in as count and comes back as the length the library reports; that many bytes
			// are copied and returned.
			if (data.Length < index + count)
			{
				throw new UkeyBufferTooSmallException();
			}
			IntPtr intPtr = Marshal.AllocHGlobal(count);
			uint length = (uint)count;
			uint errorCode = Ukey.ReadSystemInfo(this.ukeyHandle, (uint)offset, intPtr, ref length);
			if (errorCode != 0)
			{
				Marshal.FreeHGlobal(intPtr);
				Ukey.ThrowException(errorCode);
				throw new Exception("It's impossible.");
			}
			PublicMethod.CopyIntPtrToArray(intPtr, ref data, index, (int)length);
			Marshal.FreeHGlobal(intPtr);
			return (int)length;
		}

		[DllImport("ukey.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "Ukey_WriteUserInfo")]
		private static extern uint WriteUserInfo(int hKey, uint dwOffset, IntPtr pbData, uint dwDataLen);

		/// <summary>
		/// 写入数据，dwOffset需是128的整数倍
		/// </summary>
		/// <param name="dwFileOffset">偏移 需是128的整数倍</param>
		/// <param name="pbData">数据</param>
		/// <param name="dwDataLen">写入长度</param>
		/// <returns></returns>
		public bool WriteUserInfo(int dwFileOffset, byte[] pbData, int dwDataLen)
		{
			//每128写一次
			int round = dwDataLen % 128 == 0 ? dwDataLen / 128 - 1 : dwDataLen / 128; //需要循环的次数
			int i = 0;
			uint num = 0;
			int lenTemp = 0;
			// Copies from the start of pbData, since there is no index parameter; the chunking is
			// the same as in WriteSystemInfo.
			IntPtr intptr = PublicMethod.CopyArrayToIntPtr(pbData);
			for (; i < round; i++)
			{
				num = Ukey.WriteUserInfo(this.ukeyHandle, (uint)(dwFileOffset + lenTemp), intptr + lenTemp, 128);
				if (num != 0)
				{
					Marshal.FreeHGlobal(intptr);
					Ukey.ThrowException(num);
					throw new Exception("It's impossible.");
				}
				lenTemp = lenTemp + 128;
			}
			num = Ukey.WriteUserInfo(this.ukeyHandle, (uint)(dwFileOffset + lenTemp), intptr + lenTemp, (uint)(dwDataLen - lenTemp));
			if (num != 0)
			{
				Marshal.FreeHGlobal(intptr);
				Ukey.ThrowException(num);
				throw new Exception("It's impossible.");
			}
			Marshal.FreeHGlobal(intptr);
			return true;
		}

		/// <summary>
		/// 从UKEY读数据，offset需是128的整数倍
		/// </summary>
		/// <param name="data">数据</param>
		/// <param name="index">写入到目的地安排索引</param>
		/// <param name="offset">偏移 需是128的整数倍</param>
		/// <param name="count">读取长度</param>
		/// <returns></returns>
		public int ReadUserInfo(byte[] data, int index, int offset, int count)
		{
			// Same bounds check and returned-length handling as ReadSystemInfo, against the user
			// data area.
			if (data.Length < index + count)
			{
				throw new UkeyBufferTooSmallException();
			}
			IntPtr intPtr = Marshal.AllocHGlobal(count);
			uint length = (uint)count;
			uint errorCode = Ukey.ReadUserInfo(this.ukeyHandle, (uint)offset, intPtr, ref length);
			if (errorCode != 0)
			{
				Marshal.FreeHGlobal(intPtr);
				Ukey.ThrowException(errorCode);
				throw new Exception("It's impossible.");
			}
			PublicMethod.CopyIntPtrToArray(intPtr, ref data, index, (int)length);
			Marshal.FreeHGlobal(intPtr);
			return (int)length;
		}

		[DllImport("ukey.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "Ukey_ReadUserInfo")]
		private static extern uint ReadUserInfo(int hKey, uint dwOffset, IntPtr pbData, ref uint pdwDataLen);

		#endregion 读写UKEY工作区 用于绑定UKEY 不相关

		[DllImport("ukey.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "Ukey_GetInternalError")]
		private static extern uint GetInternalError();

		//获取 UKEYERROR
		protected static void ThrowException(uint errorCode)
		{
			// Codes 1 to 14 and 65535 each map to a dedicated exception. Codes 65 to 80 become
			// UkeyInvalidParamException carrying the code minus 64; for example, 67 gives 3. Any
			// other code, including 0, returns without throwing, which is why each caller follows
			// this call with its own throw.
			switch (errorCode)
			{
				case 1u:
					throw new UkeyNotFoundException("Ukey not found.");

				case 2u:
					throw new UkeyOpenFailedException("Ukey open failed.");

				case 3u:
					throw new PinErrorException("Pin error.");

				case 4u:
					throw new NewPinTooShortException("New pin too short.");

				case 5u:
					throw new NewPinTooLongException("New pin too long.");

				case 6u:
					throw new UkeyHasBeenLockedException("Ukey has been locked.");

				case 7u:
					throw new UkeyDeviceEventHasRegistedException();

				case 8u:
					throw new UkeyNotOpenException();

				case 9u:
					throw new UkeyInvalidHandleException();

				case 10u:
					throw new UkeyIsOpenException();

				case 11u:
					throw new UkeyCommandTransmitException();

				case 12u:
					throw new UkeyVerifyFailedException();

				case 13u:
					throw new UkeyBufferTooSmallException();

				case 14u:
					throw new UkeyFileOverflowException();

				case 65535u:
					throw new UkeyInnerException();
			}
			if (errorCode < 81u && errorCode > 64u)
			{
				throw new UkeyInvalidParamException((int)(errorCode - 64));
			}
		}
	}
}
