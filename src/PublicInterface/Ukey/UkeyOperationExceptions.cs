/*
 * Defines the typed errors for Ukey operations, so callers can catch each kind of failure on its
 * own. Every class derives from UkeyException and only passes its arguments on to it. Most classes
 * have the same four constructors: empty, message, serialization, and message with inner
 * exception. UkeyInvalidParamException differs: in place of the empty constructor it takes an int
 * parameter number and keeps it in HResult. No class adds fields or logic, so any other behaviour
 * comes from UkeyException.
 */
using PublicInterface;
using System;

namespace PublicInterface
{
    /// <summary>
    /// 事件已经被注册异常
    /// </summary>
    public class UkeyDeviceEventHasRegistedException : UkeyException
    {
        /// <summary>
        /// With no arguments, the message is whatever UkeyException gives by default; the exception
        /// type alone tells the handler what went wrong.
        /// </summary>
        public UkeyDeviceEventHasRegistedException()
        {
        }
        public UkeyDeviceEventHasRegistedException(string msg)
            : base(msg)
        {
        }
        /// <summary>
        /// Used by runtime serialization to rebuild the exception from stored data; it only
        /// forwards to the base, so any extra state has to be restored there.
        /// </summary>
        public UkeyDeviceEventHasRegistedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {

        }
        /// <summary>
        /// Wrap a lower-level error here so the original cause stays reachable through
        /// InnerException.
        /// </summary>
        public UkeyDeviceEventHasRegistedException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }

    /// <summary>
    /// Ukey没有打开异常
    /// </summary>
    public class UkeyNotOpenException : UkeyException
    {
        /// <summary>
        /// Only the type tells this apart from its siblings, so a catch block has to name this
        /// class to handle it separately from other UkeyException types.
        /// </summary>
        public UkeyNotOpenException()
        {
        }
        public UkeyNotOpenException(string msg)
            : base(msg)
        {
        }
        public UkeyNotOpenException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {

        }
        public UkeyNotOpenException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }

    /// <summary>
    /// 已经有一个Ukey打开异常
    /// </summary>
    public class UkeyIsOpenException : UkeyException
    {
        public UkeyIsOpenException()
        {
        }
        public UkeyIsOpenException(string msg)
            : base(msg)
        {
        }
        public UkeyIsOpenException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {

        }
        public UkeyIsOpenException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }

    /// <summary>
    /// 无效的句柄异常
    /// </summary>
    public class UkeyInvalidHandleException : UkeyException
    {
        public UkeyInvalidHandleException()
        {
        }
        public UkeyInvalidHandleException(string msg)
            : base(msg)
        {
        }
        public UkeyInvalidHandleException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {

        }
        public UkeyInvalidHandleException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }

    /// <summary>
    /// 命令发送失败异常
    /// </summary>
    public class UkeyCommandTransmitException : UkeyException
    {
        public UkeyCommandTransmitException()
        {
        }
        public UkeyCommandTransmitException(string msg)
            : base(msg)
        {
        }
        public UkeyCommandTransmitException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {

        }
        public UkeyCommandTransmitException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }

    /// <summary>
    /// 验证失败异常
    /// </summary>
    public class UkeyVerifyFailedException : UkeyException
    {
        /// <summary>
        /// Each class repeats every constructor because C# does not inherit constructors; a derived
        /// exception exposes only the overloads it declares itself.
        /// </summary>
        public UkeyVerifyFailedException()
        {
        }
        public UkeyVerifyFailedException(string msg)
            : base(msg)
        {
        }
        public UkeyVerifyFailedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {

        }
        public UkeyVerifyFailedException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }

    /// <summary>
    /// 数据存储空间太小异常
    /// </summary>
    public class UkeyBufferTooSmallException : UkeyException
    {
        public UkeyBufferTooSmallException()
        {
        }
        public UkeyBufferTooSmallException(string msg)
            : base(msg)
        {
        }
        public UkeyBufferTooSmallException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {

        }
        public UkeyBufferTooSmallException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }

    /// <summary>
    /// 文件空间超出isp空间异常
    /// </summary>
    public class UkeyFileOverflowException : UkeyException
    {
        public UkeyFileOverflowException()
        {
        }
        public UkeyFileOverflowException(string msg)
            : base(msg)
        {
        }
        public UkeyFileOverflowException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {

        }
        public UkeyFileOverflowException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }

    /// <summary>
    /// 参数异常
    /// </summary>
    public class UkeyInvalidParamException : UkeyException 
    {
        /// <summary>
        /// This constructor replaces the empty one, so new UkeyInvalidParamException() with no
        /// arguments does not compile; the message stays the base default, and only HResult carries
        /// information.
        /// </summary>
        public UkeyInvalidParamException(int paramNum)
        {
            // HResult holds the given parameter number: passing 2 makes HResult read 2, in place
            // of the default code that System.Exception set.
            this.HResult = paramNum;
        }
        /// <summary>
        /// The message-based constructors leave HResult at its default, so a handler gets a
        /// parameter number from HResult only when the int constructor was used.
        /// </summary>
        public UkeyInvalidParamException(string msg)
            : base(msg)
        {
        }
        public UkeyInvalidParamException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {

        }
        public UkeyInvalidParamException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }

    /// <summary>
    /// 内部异常
    /// </summary>
    public class UkeyInnerException : UkeyException
    {
        public UkeyInnerException()
        {
        }
        public UkeyInnerException(string msg)
            : base(msg)
        {
        }
        public UkeyInnerException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {

        }
        /// <summary>
        /// As with the other classes, pass the caught exception here so its stack trace survives
        /// inside the new one.
        /// </summary>
        public UkeyInnerException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }
}
