/*
 * The fault detail that the agent's services declare in their FaultContracts, a serializable pair
 * of error code and message.
 */
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Agent.Common
{
    [DataContract]
    public class WcfFaultMessage
    {
        /// <summary>
        /// agentException must not be null, and its ErrorCode and Message are copied.
        /// </summary>
        public WcfFaultMessage(AgentException agentException)
        {
            this.ErrorCode = agentException.ErrorCode;
            this.Message = agentException.Message;
        }

        public WcfFaultMessage(string errorCode, string message)
        {
            this.ErrorCode = errorCode;
            this.Message = message;
        }

        [DataMember]
        public string ErrorCode { get; private set; }

        [DataMember]
        public string Message { get; private set; }
    }
}
