/*
 * Forwards package distribution calls to the IPackageDistributionManager given at construction:
 * listing, distributing, cancelling, state updates, additions and deletions. Calls that return a
 * value go through the inherited ExecuteFunction helper and the others through ExecuteAction, with
 * arguments and results unchanged.
 */
using System;
using System.Collections.Generic;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.PackageManagement;

namespace Velvenor.NetCim6.Client
{
  internal class PackageDistributionManager : Velvenor.NetCim6.Client.AbstractManager, IPackageDistributionManager
  {
    /// <summary>
    /// The null initializer is always overwritten by the constructor, which throws before that
    /// assignment if the argument is null.
    /// </summary>
    private readonly IPackageDistributionManager manager = null;

    public PackageDistributionManager(IPackageDistributionManager manager)
    {
      if (manager == null)
        throw new ArgumentNullException("manager");

      this.manager = manager;
    }

    public ListResult<DistributedPackage> ListDistributedPackages(DistributedPackageFilter filter = null, IEnumerable<OrderDefinition<DistributedPackagePropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
    {
      return ExecuteFunction(() => this.manager.ListDistributedPackages(filter, orderDefinitions, skip, take));
    }

    public void Distribute(params int[] distributedPackageIDs)
    {
      ExecuteAction(() => this.manager.Distribute(distributedPackageIDs));
    }

    public void Cancel(params int[] distributedPackageIDs)
    {
      ExecuteAction(() => this.manager.Cancel(distributedPackageIDs));
    }

    /// <summary>
    /// Both states and the optional errorMessage, null by default, are forwarded as given. The bool
    /// comes straight from the wrapped manager, and this wrapper does no state check of its own.
    /// </summary>
    public bool UpdateDistributedPackageState(int distributedPackageID, PackageDistributionState requiredState, PackageDistributionState newState, string errorMessage = null)
    {
      return ExecuteFunction(() => this.manager.UpdateDistributedPackageState(distributedPackageID, requiredState, newState, errorMessage));
    }

    public bool AddDistributedPackages(string contentServerName, IEnumerable<string> packageIDs)
    {
      return ExecuteFunction(() => this.manager.AddDistributedPackages(contentServerName, packageIDs));
    }

    public bool DeleteDistributedPackages(IEnumerable<int> ids)
    {
      return ExecuteFunction(() => this.manager.DeleteDistributedPackages(ids));
    }
  }
}
