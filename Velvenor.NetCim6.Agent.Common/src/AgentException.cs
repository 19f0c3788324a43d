/*
 * An exception for agent calls that carries a string error code beside its message, and
 * WcfFaultMessage copies both into a fault message.
 */
using System;

namespace Velvenor.NetCim6.Agent.Common
{
    /// <summary>
    /// Error of an agent call; ErrorCode travels in the WcfFaultMessage.
    /// </summary>
    public class AgentException : Exception
    {
        public AgentException(string errorCode)
            : base(errorCode)
        {
            this.ErrorCode = errorCode;
        }

        public AgentException(string errorCode, string message)
            : base(message)
        {
            this.ErrorCode = errorCode;
        }

        /// <summary>
        /// innerException must not be null, because its Message becomes this exception's message.
        /// </summary>
        public AgentException(string errorCode, Exception innerException)
            : base(innerException.Message, innerException)
        {
            this.ErrorCode = errorCode;
        }

        public string ErrorCode { get; private set; }
    }
}
