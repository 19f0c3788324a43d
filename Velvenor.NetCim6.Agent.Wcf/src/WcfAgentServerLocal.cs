/*
 * Exposes the local agent operations through WCF by forwarding each call to a wrapped
 * IAgentServerLocal. Any exception is rethrown as a FaultException carrying a WcfFaultMessage.
 * When no exception occurs, the result of GetNetCimConfig is passed back unchanged.
 */
using System;
using System.ServiceModel;
using Velvenor.NetCim6.Agent.Common;

namespace Velvenor.NetCim6.Agent.Wcf {
    /// <summary>
    /// A single instance serves all calls, and ConcurrencyMode.Multiple lets them run in parallel,
    /// so the wrapped service is reached from several threads at once.
    /// </summary>
    [ServiceBehavior (InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class WcfAgentServerLocal : IAgentServerLocal {
        private readonly IAgentServerLocal agentServerLocal;

        public WcfAgentServerLocal (IAgentServerLocal agentServerLocal) {
            // Throwing on null at construction keeps every later forward free of a null check.
            this.agentServerLocal = agentServerLocal ?? throw new ArgumentNullException (nameof (agentServerLocal));
        }

        public NetCimConfig GetNetCimConfig () {
            return ExecuteFunction (() => agentServerLocal.GetNetCimConfig ());
        }

        public void RestartAndRecoverCurrentOsdSequence () {
            ExecuteAction (() => agentServerLocal.RestartAndRecoverCurrentOsdSequence ());
        }

        /// <summary>
        /// Returns the wrapped call's value. An AgentException becomes a fault built from the
        /// exception itself, while any other exception passes only the string UnknownError and its
        /// message to WcfFaultMessage.
        /// </summary>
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
        /// Applies the same mapping as ExecuteFunction to calls with no result; the more specific
        /// AgentException catch must stay first.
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
