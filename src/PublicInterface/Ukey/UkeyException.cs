/*
 * Declares the exception types that Ukey.ThrowException raises for native status codes.
 * UkeyException derives from ApplicationException and the types here derive from it, so callers
 * can catch any of them through the base type. Each constructor forwards its message,
 * serialization data or inner exception unchanged to the base.
 */
using System;
using System.Runtime.Serialization;

namespace PublicInterface
{
	/// <summary>
	/// Only this base type has a parameterless constructor; the derived types here require a
	/// message, serialization data or an inner exception.
	/// </summary>
	public class UkeyException : ApplicationException
	{
		public UkeyException()
		{
		}

		public UkeyException(string msg) : base(msg)
		{
		}

		/// <summary>
		/// Deserialization constructor, passed straight to ApplicationException.
		/// </summary>
		public UkeyException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public UkeyException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}

	/// <summary>
	/// Raised for status 1, with the message "Ukey not found."
	/// </summary>
	public class UkeyNotFoundException : UkeyException
	{
		public UkeyNotFoundException(string msg) : base(msg)
		{
		}

		public UkeyNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public UkeyNotFoundException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}

	public class UkeyOpenFailedException : UkeyException
	{
		public UkeyOpenFailedException(string msg) : base(msg)
		{
		}

		public UkeyOpenFailedException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public UkeyOpenFailedException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}

	/// <summary>
	/// Raised for status 3, with the message "Pin error."
	/// </summary>
	public class PinErrorException : UkeyException
	{
		public PinErrorException(string msg) : base(msg)
		{
		}

		public PinErrorException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public PinErrorException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}

	public class NewPinTooShortException : UkeyException
	{
		public NewPinTooShortException(string msg) : base(msg)
		{
		}

		public NewPinTooShortException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public NewPinTooShortException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}

	public class NewPinTooLongException : UkeyException
	{
		public NewPinTooLongException(string msg) : base(msg)
		{
		}

		public NewPinTooLongException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public NewPinTooLongException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}

	/// <summary>
	/// Raised for status 6, with the message "Ukey has been locked."
	/// </summary>
	public class UkeyHasBeenLockedException : UkeyException
	{
		public UkeyHasBeenLockedException(string msg) : base(msg)
		{
		}

		public UkeyHasBeenLockedException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public UkeyHasBeenLockedException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
