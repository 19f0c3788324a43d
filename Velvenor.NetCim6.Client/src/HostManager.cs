/*
 * Gives client code the host operations, including single and batch deletion, import handling,
 * listing and search, by forwarding each call to the IHostManager supplied at construction. Calls
 * that return a value go through the inherited ExecuteFunction helper and the rest through
 * ExecuteAction, each inside a lambda that captures the arguments. The wrapper keeps no state
 * besides the wrapped manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HostManagement;

namespace Velvenor.NetCim6.Client
{
  internal class HostManager : AbstractManager, IHostManager
  {
    private readonly IHostManager manager;

    public HostManager(IHostManager manager)
    {
      if (manager == null)
        throw new ArgumentNullException("manager");

      this.manager = manager;
    }

    public int AddHost(HostAttributes attributes)
    {
      return ExecuteFunction(() => manager.AddHost(attributes));
    }

    public void DeleteHost(int id)
    {
      ExecuteAction(() => manager.DeleteHost(id));
    }

    /// <summary>
    /// The params array reaches the wrapped manager as the same array object, so a call with no
    /// ids, such as DeleteHosts(), forwards an empty array.
    /// </summary>
    public void DeleteHosts(params int[] ids)
    {
      ExecuteAction(() => manager.DeleteHosts(ids));
    }

    public Host GetHost(int id)
    {
      return ExecuteFunction(() => manager.GetHost(id));
    }

    public ImportHostHandle GetImportHostHandle(Guid handleID)
    {
      return ExecuteFunction(() => manager.GetImportHostHandle(handleID));
    }

    public ImportHostHandle ImportHosts(IEnumerable<HostAttributes> attributes)
    {
      return ExecuteFunction(() => manager.ImportHosts(attributes));
    }

    public ListResult<Host> ListHosts(HostFilter filter = null, IEnumerable<OrderDefinition<HostPropertyName>> orderDefinitions = null, 
	int skip = 0, int take = 1000)
    {
      return ExecuteFunction(() => manager.ListHosts(filter, orderDefinitions, skip, take));
    }

    public ListResult<Host> SearchHosts(string searchCriteria, int skip = 0, int take = 1000)
    {
      return ExecuteFunction(() => manager.SearchHosts(searchCriteria, skip, take));
    }

    /// <summary>
    /// The returned Stream goes straight to the caller, and this wrapper keeps no reference to it
    /// and does not dispose it.
    /// </summary>
    public Stream PublishImportHostTemplate()
    {
      return ExecuteFunction(() => manager.PublishImportHostTemplate());
    }

    /// <summary>
    /// The stream argument is only passed along; this wrapper does not read, rewind or dispose it.
    /// </summary>
    public ICollection<ImportHostAttributes> ReadImportHostFile(Stream stream)
    {
      return ExecuteFunction(() => manager.ReadImportHostFile(stream));
    }

    public void ResetConfigChangedFlag(IEnumerable<int> ids)
    {
      ExecuteAction(() => manager.ResetConfigChangedFlag(ids));
    }

    public bool UpdateHost(int id, HostAttributes attributes)
    {
      return ExecuteFunction(() => manager.UpdateHost(id, attributes));
    }

    public HostSyncSummaryState GetHostSyncSummaryState()
    {
      return ExecuteFunction(() => manager.GetHostSyncSummaryState());
    }
  }
}
