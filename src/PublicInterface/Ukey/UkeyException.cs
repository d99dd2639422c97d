using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace PublicInterface
{
	public class UkeyException : ApplicationException
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public UkeyException()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public UkeyException(string msg) : base(msg)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public UkeyException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public UkeyException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}

	public class UkeyNotFoundException : UkeyException
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public UkeyNotFoundException(string msg) : base(msg)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public UkeyNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public UkeyNotFoundException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}

	public class UkeyOpenFailedException : UkeyException
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public UkeyOpenFailedException(string msg) : base(msg)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public UkeyOpenFailedException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public UkeyOpenFailedException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}

	public class PinErrorException : UkeyException
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public PinErrorException(string msg) : base(msg)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public PinErrorException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public PinErrorException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}

	public class NewPinTooShortException : UkeyException
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public NewPinTooShortException(string msg) : base(msg)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public NewPinTooShortException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public NewPinTooShortException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}

	public class NewPinTooLongException : UkeyException
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public NewPinTooLongException(string msg) : base(msg)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public NewPinTooLongException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public NewPinTooLongException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}

	public class UkeyHasBeenLockedException : UkeyException
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public UkeyHasBeenLockedException(string msg) : base(msg)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public UkeyHasBeenLockedException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public UkeyHasBeenLockedException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
