/*
 * Exception hierarchy of the server. Every kind derives from NetCimException, and WcfFaultMessage
 * carries one across the wire by its type name, error code and message.
 */
using System;

namespace Velvenor.NetCim6.Common
{
    public class NetCimException : Exception
    {
        public NetCimException() { }

        public NetCimException(string message) : base(message) { }

        public NetCimException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// A rule of the server was broken; ErrorCode is one of the ErrorCode constants.
    /// </summary>
    public class NetCimBusinessException : NetCimException
    {
        /// <summary>
        /// With no message, the error code becomes the message too. For example, new
        /// NetCimBusinessException(ErrorCode.LicenseExpired) has both Message and ErrorCode set to
        /// that constant.
        /// </summary>
        public NetCimBusinessException(string errorCode, string message = null)
            : base(message ?? errorCode)
        {
            ErrorCode = errorCode;
        }

        public string ErrorCode { get; private set; }
    }

    /// <summary>
    /// Carries only a message, so WcfFaultMessage rebuilds it from its message alone.
    /// </summary>
    public class NetCimDataAccessException : NetCimException
    {
        public NetCimDataAccessException(string message) : base(message) { }

        public NetCimDataAccessException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// The licence refuses the call; the message is the licence error code.
    /// </summary>
    public class NetCimLicensingException : NetCimException
    {
        public NetCimLicensingException() { }

        public NetCimLicensingException(string message) : base(message) { }

        public NetCimLicensingException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// Has no message-only constructor. WcfFaultMessage turns this kind, and
    /// NetCimCommunicationException, back into a plain NetCimException.
    /// </summary>
    public class NetCimSecurityException : NetCimException
    {
        public NetCimSecurityException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class NetCimCommunicationException : NetCimException
    {
        public NetCimCommunicationException(string message, Exception innerException) : base(message, innerException) { }
    }
}
