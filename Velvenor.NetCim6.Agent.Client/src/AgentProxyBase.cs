/*
 * Wraps each proxy call so failures reach callers as AgentException. A service fault carrying
 * WcfFaultMessage becomes an AgentException with the fault's error code and message. Security,
 * communication and other exceptions become one whose first argument names the kind, with the
 * original as inner exception. ExecuteFunction returns the call's result, and ExecuteAction covers
 * calls without one.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Security;
using Velvenor.NetCim6.Agent.Common;

namespace Velvenor.NetCim6.Agent.Client
{
    /// <summary>
    /// Server proxy base class to check FaultMessage exception.
    /// </summary>
    public class AgentProxyBase
    {
        /// <summary>
        /// Catch order matters: FaultException&lt;WcfFaultMessage&gt; and both security exceptions
        /// derive from CommunicationException, so they must come before it or that clause would
        /// take them.
        /// </summary>
        protected static T ExecuteFunction<T>(Func<T> function)
        {
            try
            {
                return function();
            }
            catch (FaultException<WcfFaultMessage> agentFaultException)
            {
                // Only the fault's code and message are carried over; the FaultException itself is
                // not kept as inner exception.
                var agentException = new AgentException(agentFaultException.Detail.ErrorCode, agentFaultException.Detail.Message);
                throw agentException;
            }
            catch (SecurityAccessDeniedException exception)
            {
                throw new AgentException("SecurityAccessDeniedException", exception);
            }
            catch (SecurityNegotiationException exception)
            {
                throw new AgentException("SecurityNegotiationException", exception);
            }
            catch (CommunicationException exception)
            {
                throw new AgentException("CommunicationException", exception);
            }
            catch (Exception exception)
            {
                // Also takes a TimeoutException, which is not a CommunicationException.
                throw new AgentException("UnknownError", exception);
            }                                       
        }

        /// <summary>
        /// Same mapping as ExecuteFunction, for calls with no result.
        /// </summary>
        protected static void ExecuteAction(Action action)
        {
            try
            {
                action();
            }
            catch(FaultException<WcfFaultMessage> agentFaultException)
            {
                var agentException = new AgentException(agentFaultException.Detail.ErrorCode, agentFaultException.Detail.Message);
                throw agentException;                
            }
            catch(SecurityAccessDeniedException exception)
            {
                throw new AgentException("SecurityAccessDeniedException", exception);
            }
            catch(SecurityNegotiationException exception)
            {
                throw new AgentException("SecurityNegotiationException", exception);
            }
            catch(CommunicationException exception)
            {
                throw new AgentException("CommunicationException", exception);
            }
            catch(Exception exception)
            {
                throw new AgentException("UnknownError", exception);
            }            
        }
    }

}
