using System;

namespace Velvenor.NetCim6.ContentServer.Common
{
    /// <summary>
    /// Error of a content server call; ErrorCode travels in the WcfFaultMessage.
    /// </summary>
    public class ContentServerException : Exception
    {
        public ContentServerException(string errorCode, string message)
            : base(message)
        {
            this.ErrorCode = errorCode;
        }

        public ContentServerException(string errorCode, Exception innerException)
            : base(innerException.Message, innerException)
        {
            this.ErrorCode = errorCode;
        }

        public string ErrorCode { get; private set; }
    }
}
