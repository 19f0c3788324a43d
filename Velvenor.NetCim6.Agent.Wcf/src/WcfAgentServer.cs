/*
 * Exposes an agent server through WCF by forwarding each call to a wrapped IAgentServer. Any
 * exception from that call is rethrown as a FaultException carrying a WcfFaultMessage, so clients
 * receive typed faults rather than raw exceptions.
 */
using System;
using System.ServiceModel;
using Velvenor.NetCim6.Agent.Common;

namespace Velvenor.NetCim6.Agent.Wcf {
    /// <summary>
    /// WCF hosts one shared instance and lets calls enter it at the same time, so the wrapped
    /// server must handle concurrent Refresh calls.
    /// </summary>
    [ServiceBehavior (InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class WcfAgentServer : IAgentServer {
        private readonly IAgentServer agentServer;

        public WcfAgentServer (IAgentServer agentServer) {
            // Rejecting null here means the forwarding methods never need to check the field.
            if (agentServer == null) {
                throw new ArgumentNullException (nameof (agentServer));
            }

            this.agentServer = agentServer;
        }

        public void Refresh () {
            ExecuteAction (() => agentServer.Refresh ());
        }

        private static T ExecuteFunction<T> (Func<T> function) {
            try {
                return function.Invoke ();
            }
            catch (AgentException e) {
                throw new FaultException<WcfFaultMessage> (new WcfFaultMessage (e));
            }
            catch (Exception e) {
                throw new FaultException<WcfFaultMessage> (new WcfFaultMessage ("UnknownError", e.Message));
            }
        }

        /// <summary>
        /// AgentException is caught before Exception so that its own details reach WcfFaultMessage;
        /// any other error passes only the string UnknownError and its message.
        /// </summary>
        private static void ExecuteAction (Action action) {
            try {
                action.Invoke ();
            }
            catch (AgentException e) {
                throw new FaultException<WcfFaultMessage> (new WcfFaultMessage (e));
            }
            catch (Exception e) {
                throw new FaultException<WcfFaultMessage> (new WcfFaultMessage ("UnknownError", e.Message));
            }
        }
    }
}
