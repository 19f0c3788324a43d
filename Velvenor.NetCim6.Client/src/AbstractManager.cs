/*
 * Runs a service call passed as a delegate and turns whatever it throws into the client's own
 * exception types, so every manager wrapper built on this class gives callers one error model. A
 * typed WCF fault is replaced by the exception its detail builds. The three WCF security
 * exceptions become NetCimSecurityException, other communication failures become
 * NetCimCommunicationException, and anything else becomes NetCimException. ExecuteFunction and
 * ExecuteAction apply the same mapping, one for calls with a result and one without.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Security;
using System.ServiceModel.Channels;
using Velvenor.NetCim6.Common;

namespace Velvenor.NetCim6.Client
{
    internal abstract class AbstractManager
    {
        protected AbstractManager()
        {
        }

        /// <summary>
        /// The fault and security exceptions all derive from CommunicationException, so their
        /// clauses must stay ahead of it; a TimeoutException is not a CommunicationException and
        /// falls through to NetCimException.
        /// </summary>
        protected static T ExecuteFunction<T>(Func<T> function)
        {
            try
            {
                return function();
            }
            catch (FaultException<WcfFaultMessage> exn)
            {
                // An exception thrown from here leaves the method directly, because later catch
                // clauses of the same try never see it.
                throw exn.Detail.GetException();
            }
            catch (SecurityAccessDeniedException exn)
            {
                throw new NetCimSecurityException(exn.Message, exn);
            }
            catch (SecurityNegotiationException exn)
            {
                throw new NetCimSecurityException(exn.Message, exn);
            }
            catch (MessageSecurityException exn)
            {
                throw new NetCimSecurityException(exn.Message, exn);
            }
            catch (CommunicationException exn)
            {
                throw new NetCimCommunicationException(exn.Message, exn);
            }
            catch (Exception exn)
            {
                throw new NetCimException(exn.Message, exn);
            }
        }

        protected static void ExecuteAction(Action action)
        {
            try
            {
                action();
            }
            catch (FaultException<WcfFaultMessage> exn)
            {
                throw exn.Detail.GetException();
            }
            catch (SecurityAccessDeniedException exn)
            {
                throw new NetCimSecurityException(exn.Message, exn);
            }
            catch (SecurityNegotiationException exn)
            {
                throw new NetCimSecurityException(exn.Message, exn);
            }
            catch (MessageSecurityException exn)
            {
                throw new NetCimSecurityException(exn.Message, exn);
            }
            catch (CommunicationException exn)
            {
                throw new NetCimCommunicationException(exn.Message, exn);
            }
            catch (Exception exn)
            {
                throw new NetCimException(exn.Message, exn);
            }
        }
    }
}
