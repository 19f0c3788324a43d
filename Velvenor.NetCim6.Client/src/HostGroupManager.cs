/*
 * Gives client code the host group and broadcast address operations by forwarding each call, with
 * its arguments unchanged, to the IHostGroupManager given at construction. Calls that return a
 * value run inside a lambda handed to the inherited ExecuteFunction helper, and the rest run
 * through ExecuteAction. The wrapped manager is the only state, and it never changes after
 * construction.
 */
using System;
using System.Collections.Generic;
using Velvenor.NetCim6.Common.HostGroupManagement;

namespace Velvenor.NetCim6.Client
{
  internal class HostGroupManager : AbstractManager, IHostGroupManager
  {
    private readonly IHostGroupManager manager;

    public HostGroupManager(IHostGroupManager manager)
    {
      // A null target is rejected here, so a missing channel fails at construction and not at the
      // first forwarded call.
      if (manager == null)
        throw new ArgumentNullException("manager");

      this.manager = manager;
    }

    public int AddHostGroup(HostGroupAttributes attributes)
    {
      return ExecuteFunction(() => manager.AddHostGroup(attributes));
    }

    public int AddHostGroupBroadcastAddress(HostGroupBroadcastAddressAttributes attributes, int hostGroupID)
    {
      return ExecuteFunction(() => manager.AddHostGroupBroadcastAddress(attributes, hostGroupID));
    }

    public void ConsolidateHostGroupBroadcastAddresses(int hostGroupID)
    {
      ExecuteAction(() => manager.ConsolidateHostGroupBroadcastAddresses(hostGroupID));
    }

    public void DeleteHostGroup(int id)
    {
      ExecuteAction(() => manager.DeleteHostGroup(id));
    }

    public void DeleteHostGroupBroadcastAddress(int id)
    {
      ExecuteAction(() => manager.DeleteHostGroupBroadcastAddress(id));
    }

    public HostGroup GetHostGroup(int id)
    {
      return ExecuteFunction(() => manager.GetHostGroup(id));
    }

    public Common.ListResult<HostGroupBroadcastAddress> ListHostGroupBroadcastAddresses(
	HostGroupBroadcastAddressFilter filter, IEnumerable<Common.OrderDefinition<Common.HostGroupBroadcastAddressPropertyName>> orderDefinitions = null, 
	int skip = 0, int take = 1000)
    {
      return ExecuteFunction(() => manager.ListHostGroupBroadcastAddresses(filter, orderDefinitions, skip, take));
    }

    /// <summary>
    /// The skip and take defaults of 0 and 1000 apply only to callers that hold this class type.
    /// Calls made through the interface use the interface's own defaults.
    /// </summary>
    public Common.ListResult<HostGroup> ListHostGroups(
	HostGroupFilter filter = null, IEnumerable<Common.OrderDefinition<HostGroupPropertyName>> orderDefinitions = null, 
	int skip = 0, int take = 1000)
    {
      return ExecuteFunction(() => manager.ListHostGroups(filter, orderDefinitions, skip, take));
    }

    public void SetHostGroupBroadcastAddressEnabledState(int id, bool enabled)
    {
      ExecuteAction(() => manager.SetHostGroupBroadcastAddressEnabledState(id, enabled));
    }

    public bool UpdateHostGroup(int id, HostGroupAttributes attributes)
    {
      return ExecuteFunction(() => manager.UpdateHostGroup(id, attributes));
    }
  }
}
