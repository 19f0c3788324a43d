/*
 * Forwards runtime calls made for hosts to the IHostRuntimeManager given at construction; some are
 * keyed by a BIOS GUID and others by a host or job id. Each call runs through the inherited
 * ExecuteFunction or ExecuteAction helper, and arguments and results pass through unchanged.
 */
using System;
using System.Collections.Generic;
using Velvenor.NetCim6.Common.ContentServerManagement;
using Velvenor.NetCim6.Common.HostJobManagement;
using Velvenor.NetCim6.Common.HostRuntimeManagement;

namespace Velvenor.NetCim6.Client
{
  internal class HostRuntimeManager : AbstractManager, IHostRuntimeManager
  {
    private readonly IHostRuntimeManager manager;

    public HostRuntimeManager(IHostRuntimeManager manager)
    {
      if (manager == null)
        throw new ArgumentNullException("manager");

      this.manager = manager;
    }

    public HostBootParams GetHostBootParams(Guid biosGuid)
    {
      return ExecuteFunction(() => manager.GetHostBootParams(biosGuid));
    }

    public HostJobData GetHostJobData(Guid biosGuid)
    {
      return ExecuteFunction(() => manager.GetHostJobData(biosGuid));
    }

    public void CompleteHostJob(int hostID, HostJobState hostJobState)
    {
      ExecuteAction(() => manager.CompleteHostJob(hostID, hostJobState));
    }

    public ICollection<ContentServer> ListAvailableContentServers(int hostID, string packageID, int revision)
    {
      return ExecuteFunction(() => manager.ListAvailableContentServers(hostID, packageID, revision));
    }

    /// <summary>
    /// The params array is forwarded as received, so a call with no package references sends an
    /// empty array.
    /// </summary>
    public ContentServerPackageMap GetContentServerPackageMap(Guid biosGuid, params PackageReference[] packageReferences)
    {
      return ExecuteFunction(() => manager.GetContentServerPackageMap(biosGuid, packageReferences));
    }

    /// <summary>
    /// A null result from the wrapped manager stays null here, because this wrapper supplies no
    /// default state.
    /// </summary>
    public HostJobState? GetHostJobState(int hostJobID)
    {
      return ExecuteFunction(() => manager.GetHostJobState(hostJobID));
    }
  }
}
