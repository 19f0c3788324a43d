/*
 * Forwards host job operations to the IHostJobManager given at construction: cancelling, waking,
 * online checks, job creation, listing and the summary state. Each call is wrapped in the
 * inherited ExecuteAction or ExecuteFunction helper, depending on whether it returns a value.
 * Arguments and results pass through unchanged.
 */
using System;
using System.Collections.Generic;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HostJobManagement;

namespace Velvenor.NetCim6.Client
{
  internal class HostJobManager : AbstractManager, IHostJobManager
  {
    private readonly IHostJobManager manager;

    public HostJobManager(IHostJobManager manager)
    {
      if (manager == null)
        throw new ArgumentNullException("manager");

      this.manager = manager;
    }

    public void CancelHostJobs(IEnumerable<int> ids)
    {
      ExecuteAction(() => manager.CancelHostJobs(ids));
    }

    /// <summary>
    /// The returned dictionary is passed back as is, and this wrapper adds no entries for ids that
    /// the wrapped manager leaves out.
    /// </summary>
    public IDictionary<int, bool> CheckHostsOnline(IEnumerable<int> ids)
    {
      return ExecuteFunction(() => manager.CheckHostsOnline(ids));
    }

    public void CreateDeploymentJob(DeploymentJobConfig jobConfig)
    {
      ExecuteAction(() => manager.CreateDeploymentJob(jobConfig));
    }

    public void CreateRapidRecoveryJob(RapidRecoveryJobConfig jobConfig)
    {
      ExecuteAction(() => manager.CreateRapidRecoveryJob(jobConfig));
    }

    public ListResult<HostJob> ListHostJobs(HostJobFilter filter = null, IEnumerable<OrderDefinition<HostJobPropertyName>> orderDefinitions = null, 
	int skip = 0, int take = 1000)
    {
      return ExecuteFunction(() => manager.ListHostJobs(filter, orderDefinitions, skip, take));
    }

    public void WakeUpHosts(IEnumerable<int> ids)
    {
      ExecuteAction(() => manager.WakeUpHosts(ids));
    }

    public JobSummaryState GetJobSummaryState()
    {
      return ExecuteFunction(() => manager.GetJobSummaryState());
    }
  }
}
