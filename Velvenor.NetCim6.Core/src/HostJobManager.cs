/*
 * Creates, lists, cancels and advances host jobs, reports job counts per state, pings hosts and
 * forwards wake-on-LAN requests. Every path that writes job data follows the same order: the
 * validation object checks the request, the job data access writes, and then the state of each
 * affected host and of their host groups is recalculated. Creating jobs also raises HostJobAdded
 * after that recalculation. Most public methods let NetCimException through unchanged and wrap any
 * other exception in one.
 */
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HostJobManagement;
using Velvenor.NetCim6.DataAccess;
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using IHostJobManager = Velvenor.NetCim6.Common.HostJobManagement.IHostJobManager;

namespace Velvenor.NetCim6.Core
{
    /// <summary>
    /// Provides methods for managing host jobs.
    /// </summary>
    internal class HostJobManager : IInternalHostJobManager, IHostJobManager
    {
        //*************************
        // Constant

        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        //*************************
        // Instance

        private readonly IHostJobValidation validation;
        private readonly IHostJobDataAccess dataAccess;
        private readonly IHostDataAccess hostDataAccess;
        private readonly IHostGroupDataAccess hostGroupDataAccess;
        private readonly INetworkHelper networkHelper;
        private readonly IGlobalConfig globalConfig;
        private readonly IWakeOnLanExecutor wakeOnLanExecutor;

        /// <summary>
        /// Rejects a null value for any of the seven dependencies, so no other member checks them
        /// again.
        /// </summary>
        public HostJobManager(
            IHostJobValidation validation, 
            IHostJobDataAccess dataAccess, 
            IHostDataAccess hostDataAccess, 
            IHostGroupDataAccess hostGroupDataAccess, 
            INetworkHelper networkHelper,
            IGlobalConfig globalConfig, 
            IWakeOnLanExecutor wakeOnLanExecutor)
        {
            if (validation == null) { throw new ArgumentNullException("validation"); }
            if (dataAccess == null) { throw new ArgumentNullException("dataAccess"); }
            if (hostDataAccess == null) { throw new ArgumentNullException("hostDataAccess"); }
            if (hostGroupDataAccess == null) { throw new ArgumentNullException("hostGroupDataAccess"); }
            if (networkHelper == null) { throw new ArgumentNullException("networkHelper"); }
            if (globalConfig == null) { throw new ArgumentNullException("globalConfig"); }
            if (wakeOnLanExecutor == null) { throw new ArgumentNullException("wakeOnLanExecutor"); }
            this.validation = validation;
            this.dataAccess = dataAccess;
            this.hostDataAccess = hostDataAccess;
            this.hostGroupDataAccess = hostGroupDataAccess;
            this.networkHelper = networkHelper;
            this.globalConfig = globalConfig;
            this.wakeOnLanExecutor = wakeOnLanExecutor;
        }

        /// <summary>
        /// Raised once per create call, with no arguments, after the jobs are stored and the host
        /// and group states are recalculated.
        /// </summary>
        public event HostJobAddedHandler HostJobAdded;

        /// <summary>
        /// Passes the query straight to data access. Paging defaults to the first 1000 jobs.
        /// </summary>
        public ListResult<HostJob> ListHostJobs(
            HostJobFilter filter = null, 
            IEnumerable<OrderDefinition<HostJobPropertyName>> orderDefinitions = null, 
            int skip = 0,
            int take = 1000)
        {
            // Only NetCimDataAccessException passes through unchanged here. Any other exception,
            // including other NetCimException types, is wrapped.
            try
            {
                return dataAccess.ListHostJobs(filter, orderDefinitions, skip, take);
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }

        /// <summary>
        /// Returns null for an unknown ID instead of throwing. It makes two data access calls: an
        /// existence check, then a full read of the job.
        /// </summary>
        public HostJobState? GetHostJobState(int id)
        {
            try
            {
                if (dataAccess.HostJobExists(id))
                {
                    return dataAccess.GetHostJob(id).State;
                }
                return null;
            }
            catch (NetCimException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }

        /// <summary>
        /// Validates first, then builds one HostJob per entry in HostIDs. All of these jobs share
        /// the config's name, time and flags. DeploymentSequencesToRecover stays null for
        /// deployment jobs.
        /// </summary>
        public void CreateDeploymentJob(DeploymentJobConfig jobConfig)
        {
            if (jobConfig == null) { throw new ArgumentNullException("jobConfig"); }

            // The job query is lazy. Each enumeration inside AddHostJobs builds fresh HostJob
            // objects from jobConfig.
            try
            {
                // Validate
                validation.ValidateCreateDeploymentJob(jobConfig);

                // Create host job
                var hostJobs = jobConfig.HostIDs.Select(x => new HostJob
                {
                    HostID = x,
                    Name = jobConfig.Name,
                    Type = HostJobType.Deployment,
                    AvailableTime = jobConfig.AvailableTime,
                    WakeOnLanEnabled = jobConfig.WakeOnLanEnabled,
                    MulticastEnabled = jobConfig.MulticastEnabled,
                    DeploymentSequencesToRecover = null,
                    Rebuild = jobConfig.Rebuild,
                    Shutdown = jobConfig.Shutdown
                });
                // Add host jobs
                AddHostJobs(hostJobs);
            }
            catch (NetCimException)
            {
                // Business exceptions from validation, such as an unknown host ID, reach the
                // caller unchanged.
                throw;
            }
            catch (Exception ex)
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }

        /// <summary>
        /// Rapid recovery jobs always have multicast and rebuild set to false. Each job gets its
        /// own copy of the sequence list through ToList.
        /// </summary>
        public void CreateRapidRecoveryJob(RapidRecoveryJobConfig jobConfig)
        {
            if (jobConfig == null) { throw new ArgumentNullException("jobConfig"); }

            try
            {
                // Validate
                validation.ValidateCreateRapidRecoveryJob(jobConfig);

                // Create host job
                var hostJobs = jobConfig.HostIDs.Select(x => new HostJob
                {
                    HostID = x,
                    Name = jobConfig.Name,
                    Type = HostJobType.RapidRecovery,
                    AvailableTime = jobConfig.AvailableTime,
                    WakeOnLanEnabled = jobConfig.WakeOnLanEnabled,
                    MulticastEnabled = false,
                    DeploymentSequencesToRecover = jobConfig.DeploymentSequencesToRecover.ToList(),
                    Rebuild = false,
                    Shutdown = jobConfig.Shutdown
                });
                // Add host jobs
                AddHostJobs(hostJobs);
            }
            catch (NetCimException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }

        /// <summary>
        /// Validation allows cancellation only for jobs that are Pending or Running. The ids
        /// sequence is enumerated several times: by validation, by the update and by ToArray.
        /// </summary>
        public void CancelHostJobs(IEnumerable<int> ids)
        {
            if (ids == null) { throw new ArgumentNullException("ids"); }

            try
            {
                validation.ValidateUpdateHostJobStates(ids, HostJobState.Cancelled);
                dataAccess.UpdateHostJobStates(ids, HostJobState.Cancelled);
                // Runs after the write so that the recalculated host and group states see the
                // Cancelled jobs. The array argument binds directly to the params overload.
                UpdateDependingStatesByJob(ids.ToArray());
            }
            catch (NetCimException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }

        /// <summary>
        /// Maps each host ID to true if any of its names answers a ping. Only hosts returned by
        /// GetHostNames appear in the result, and each starts as false. Hosts are handled in
        /// parallel, and a host's names are tried in order. For example, if host 7 has names a and
        /// b, a fails and b answers, then result[7] becomes true.
        /// </summary>
        public IDictionary<int, bool> CheckHostsOnline(IEnumerable<int> ids)
        {
            if (ids == null) { throw new ArgumentNullException("ids"); }

            try
            {
                IDictionary<int, string[]> hosts = hostDataAccess.GetHostNames(ids);
                IDictionary<int, bool> result = hosts.ToDictionary(key => key.Key, value => false);
                hosts.AsParallel().ForAll(host =>
                {
                    for (int i = 0; i < host.Value.Length; i++)
                    {
                        if (networkHelper.Ping(host.Value[i]))
                        {
                            // Each worker writes only its own host's key, which already exists.
                            // The return skips the host's remaining names once one answers.
                            result[host.Key] = true;
                            return;
                        }
                    }
                });
                return result;
            }
            catch (NetCimException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // This method also logs the failure before wrapping it. The other methods in this
                // class do not.
                Log.Error("An unexpected exception occurred while checking if hosts are online.", ex);
                throw new NetCimException("An unexpected exception occurred while checking if hosts are online.", ex);
            }
        }

        /// <summary>
        /// Delegates with no null check and no wrapping, so exceptions from the executor reach the
        /// caller as they are.
        /// </summary>
        public void WakeUpHosts(IEnumerable<int> hostIDs)
        {
            wakeOnLanExecutor.WakeUpHosts(hostIDs);
        }

        /// <summary>
        /// Single-job form of the state change. HostJobValidation decides which goal states are
        /// allowed from the job's current state.
        /// </summary>
        public void UpdateHostJobState(int id, HostJobState goalState)
        {
            try
            {
                var ids = new List<int> {id};
                validation.ValidateUpdateHostJobStates(ids, goalState);
                dataAccess.UpdateHostJobStates(ids, goalState);
                // The int argument selects the single-ID overload, which wraps the ID in an array.
                UpdateDependingStatesByJob(id);
            }
            catch (NetCimException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }

        /// <summary>
        /// Counts jobs created within the configured number of days, grouped by state. int.MaxValue
        /// as take fetches every matching job. Missing states are then added with 0, so every
        /// HostJobState value has an entry. For example, with a span of 7, 3 Running jobs and 1
        /// Failed job give Running 3, Failed 1 and 0 for the rest.
        /// </summary>
        public JobSummaryState GetJobSummaryState()
        {
            try
            {
                int summarySpan = globalConfig.JobSummaryStateSpanInDays;
                // The cutoff is measured back from the current UTC time. A span of 7 means jobs
                // created in the last seven days.
                var hostFilter = new HostJobFilter {CreationTimeFrom = DateTime.UtcNow.AddDays(-summarySpan)};
                var jobs = dataAccess.ListHostJobs(hostFilter, null, 0, int.MaxValue).Items
                    .GroupBy(job => job.State, jobs => jobs)
                    .ToDictionary(x => x.Key, x => x.Count());
                var states = Enum.GetValues(typeof (HostJobState)).Cast<HostJobState>();
                foreach (var state in states)
                {
                    if (!jobs.ContainsKey(state))
                    {
                        jobs.Add(state, 0);
                    }
                }
                return new JobSummaryState
                           {
                               Categories = jobs
                           };
            }
            catch (NetCimException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("An unexpected exception occurred while getting the job summary state.", ex);
                throw new NetCimException("An unexpected exception occurred while getting the job summary state.", ex);
            }
        }

        /// <summary>
        /// Adds host jobs and updates states of depending objects (jobs, hosts and host groups).
        /// </summary>
        private void AddHostJobs(IEnumerable<HostJob> hostJobs)
        {
            // Write first, then recalculate host and group states, then notify subscribers. The
            // catch only rethrows, so other exceptions reach the calling method's handler, which
            // wraps them.
            try
            {
                dataAccess.AddHostJobs(hostJobs);
                UpdateDependingStatesByHost(hostJobs.Select(x => x.HostID).ToArray());
                // With no subscribers the event is null and nothing is raised.
                if (HostJobAdded != null)
                {
                    HostJobAdded();
                }
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads each job to find its host and removes duplicate hosts. For example, jobs 10 and 11
        /// both on host 3 lead to a single update of host 3.
        /// </summary>
        private void UpdateDependingStatesByJob(params int[] jobIDs)
        {
            List<int> hostIDs = jobIDs.ToList().Select(x => dataAccess.GetHostJob(x).HostID).Distinct().ToList();
            UpdateDependingStatesByHost(hostIDs.ToArray());
        }

        /// <summary>
        /// Non-params form used for a single job ID. It forwards to the array overload.
        /// </summary>
        private void UpdateDependingStatesByJob(int jobID)
        {
            UpdateDependingStatesByJob(new[] {jobID});
        }

        /// <summary>
        /// Updates the state of every host ID as given, duplicates included. It then reads each
        /// host's group, removes duplicate groups and updates each group once. All group updates
        /// run after all host updates.
        /// </summary>
        private void UpdateDependingStatesByHost(params int[] hostIDs)
        {
            hostIDs.ToList().ForEach(x => hostDataAccess.UpdateHostState(x));
            hostIDs.Select(x => hostDataAccess.GetHost(x).HostGroupID).Distinct().ToList().ForEach(x => hostGroupDataAccess.UpdateHostGroupState(x));
        }
    }
}
