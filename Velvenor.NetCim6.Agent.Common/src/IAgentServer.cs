using System.ServiceModel;

namespace Velvenor.NetCim6.Agent.Common
{
    /// <summary>
    /// The agent's remote service, called by content servers at http://&lt;host&gt;:80/Agent.
    /// </summary>
    [ServiceContract]
    public interface IAgentServer
    {
        /// <summary>
        /// Polls the server for host jobs now.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        void Refresh();
    }
}
