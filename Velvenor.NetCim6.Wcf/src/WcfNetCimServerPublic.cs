/*
 * Exposes an agent runtime manager over WCF. Each public method forwards its arguments to the
 * wrapped manager through ExecuteFunction or ExecuteAction, which rethrow any exception as a
 * FaultException carrying a WcfFaultMessage. A NetCimException is passed to WcfFaultMessage as it
 * is, while any other exception is first wrapped in a NetCimException with the message "Unexpected
 * error." The service runs as one instance that accepts concurrent calls, so all calls share the
 * injected manager.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.LogManagement;
using Velvenor.NetCim6.Common.HostManagement;
using Velvenor.NetCim6.Common.HostRuntimeManagement;

namespace Velvenor.NetCim6.Wcf
{
  /// <summary>
  /// Implements the WCF contract used by the NetCIM agent to communicate with the server.
  /// </summary>
  [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
  public class WcfNetCimServerPublic : IWcfNetCimServerPublic, IAgentRuntimeManager
  {
    private readonly IAgentRuntimeManager agentRuntimeManager;

    /// <summary>
    /// Rejecting null here makes a missing dependency fail at construction rather than on the first
    /// remote call.
    /// </summary>
    public WcfNetCimServerPublic(IAgentRuntimeManager agentRuntimeManager)
    {
      if (agentRuntimeManager == null)
      {
        throw new ArgumentNullException("agentRuntimeManager");
      }

      this.agentRuntimeManager = agentRuntimeManager;
    }

    public HostBootParams GetHostBootParams(Guid biosGuid)
    {
      return ExecuteFunction(() => this.agentRuntimeManager.GetHostBootParams(biosGuid));
    }

    public void SetNetworkInterfaces(Guid biosGuid, IEnumerable<NetworkInterfaceAttributes> networkInterfaces)
    {
      ExecuteAction(() => this.agentRuntimeManager.SetNetworkInterfaces(biosGuid, networkInterfaces));
    }

    public void AddLogEntriesByGuid(IEnumerable<LogEntryAttributes> logEntries, DateTime currentLocalTime, Guid biosGuid, string userName)
    {
      ExecuteAction(() => this.agentRuntimeManager.AddLogEntriesByGuid(logEntries, currentLocalTime, biosGuid, userName));
    }

    private static T ExecuteFunction<T>(Func<T> function)
    {
      try
      {
        return function();
      }
      catch (NetCimException ex)
      {
        throw new FaultException<WcfFaultMessage>(new WcfFaultMessage(ex));
      }
      catch (Exception ex)
      {
        // The original exception becomes the inner exception of the NetCimException given to
        // WcfFaultMessage.
        throw new FaultException<WcfFaultMessage>(new WcfFaultMessage(new NetCimException("Unexpected error.", ex)));
      }
    }

    /// <summary>
    /// Same fault translation as ExecuteFunction, for calls that return nothing.
    /// </summary>
    private static void ExecuteAction(Action action)
    {
      try
      {
        action();
      }
      catch (NetCimException ex)
      {
        throw new FaultException<WcfFaultMessage>(new WcfFaultMessage(ex));
      }
      catch (Exception ex)
      {
        throw new FaultException<WcfFaultMessage>(new WcfFaultMessage(new NetCimException("Unexpected error.", ex)));
      }
    }
  }
}
