using System.ServiceModel;

namespace Velvenor.NetCim6.Agent.Common
{
    /// <summary>
    /// The agent's local service, called by the tray app on the same machine.
    /// </summary>
    [ServiceContract]
    public interface IAgentServerLocal
    {
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        NetCimConfig GetNetCimConfig();

        /// <summary>
        /// Restarts the machine into the OS deployment to recover the current sequence.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        void RestartAndRecoverCurrentOsdSequence();
    }
}
