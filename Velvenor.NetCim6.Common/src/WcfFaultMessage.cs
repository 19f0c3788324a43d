/*
 * Turns a NetCimException into a serializable fault and back. The constructor records the
 * exception's kind, and GetException picks the matching type by that name.
 */
using System;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common
{
    /// <summary>
    /// Fault detail of every operation: the kind, code and message of a NetCimException, so the
    /// client can throw the same exception again.
    /// </summary>
    [DataContract]
    public class WcfFaultMessage
    {
        public WcfFaultMessage(NetCimException exception)
        {
            // Only the short type name is kept, so GetException matches by class name alone.
            this.ExceptionType = exception.GetType().Name;
            // Null for every kind except NetCimBusinessException.
            this.ErrorCode = (exception as NetCimBusinessException)?.ErrorCode;
            this.Message = exception.Message;
        }

        [DataMember]
        public string ExceptionType { get; private set; }

        [DataMember]
        public string ErrorCode { get; private set; }

        [DataMember]
        public string Message { get; private set; }

        public Exception GetException()
        {
            switch (ExceptionType)
            {
                case nameof(NetCimBusinessException):
                    return new NetCimBusinessException(ErrorCode, Message);
                case nameof(NetCimLicensingException):
                    return new NetCimLicensingException(Message);
                case nameof(NetCimDataAccessException):
                    return new NetCimDataAccessException(Message);
                // Security, communication and any unrecognised kinds come back as a plain
                // NetCimException with the same message.
                default:
                    return new NetCimException(Message);
            }
        }
    }
}
