/*
 * Runs a Quartz timer that fires every minute. On each run it finds pending, not-yet-pushed host
 * jobs with wake-on-LAN enabled whose available time has passed, asks content servers to push
 * those hosts, and marks the jobs as pushed. WakeUpHosts starts the same push on demand for given
 * host IDs. Both paths build per-host push data in CreateHostPushJobs and hand it to
 * ExecuteHostPushJobs, which makes one push call per content server. The scheduled job reaches
 * this instance through a delegate stored in its data map, and lockObject serializes Start, the
 * shutdown in Stop and each timed run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using log4net;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.ContentServerManagement;
using Velvenor.NetCim6.Common.HostGroupManagement;
using Velvenor.NetCim6.Common.HostJobManagement;
using Velvenor.NetCim6.Common.HostManagement;
using Velvenor.NetCim6.ContentServer.Common.HostPushManagement;
using Velvenor.NetCim6.DataAccess;
using Quartz;
using Quartz.Impl;
using Quartz.Simpl;

namespace Velvenor.NetCim6.Core
{
    internal class HostJobPushHandler : IHostJobPushHandler, IWakeOnLanExecutor
    {
        /// <summary>
        /// Delegate type stored in the Quartz JobDataMap, so the job class that Quartz instantiates
        /// by type can call back into this instance.
        /// </summary>
        private delegate void PushPendingHandler();

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IHostReader                     hostReader;
        private readonly IHostGroupReader                hostGroupReader;
        private readonly IContentServerReader            contentServerReader;
        private readonly IHostJobDataAccess              hostJobDataAccess;
        private readonly INetworkInterfaceReader         networkInterfaceReader;
        private readonly IContentServerProxyFactory      contentServerProxyFactory;
        private readonly IRuntimePermissionReader        runtimePermissionReader;
        private readonly IHostGroupBroadcastAddressReader hostGroupBroadcastAddressReader;
        private IScheduler pushScheduler;
        /// <summary>
        /// Written by Stop outside the lock and read by PushJobsToHosts inside it; volatile makes
        /// the write visible to the next timed run.
        /// </summary>
        private volatile bool isStopped;
        private object lockObject = new object();

        public HostJobPushHandler(IHostReader hostReader, IHostGroupReader hostGroupReader, IContentServerReader contentServerReader, IHostJobDataAccess hostJobDataAccess,
            INetworkInterfaceReader networkInterfaceReader, IContentServerProxyFactory contentServerProxyFactory, IRuntimePermissionReader runtimePermissionReader, IHostGroupBroadcastAddressReader hostGroupBroadcastAddressReader)
        {
            this.hostReader                   = hostReader ?? throw new ArgumentNullException("hostReader");
            this.hostGroupReader              = hostGroupReader ?? throw new ArgumentNullException("hostGroupReader");
            this.hostJobDataAccess            = hostJobDataAccess ?? throw new ArgumentNullException("hostJobDataAccess");
            this.contentServerReader          = contentServerReader ?? throw new ArgumentNullException("contentServerReader");
            this.networkInterfaceReader       = networkInterfaceReader ?? throw new ArgumentNullException("networkInterfaceReader");
            this.contentServerProxyFactory    = contentServerProxyFactory ?? throw new ArgumentNullException("contentServerProxyFactory");
            this.runtimePermissionReader      = runtimePermissionReader ?? throw new ArgumentNullException("runtimePermissionReader");
            this.hostGroupBroadcastAddressReader = hostGroupBroadcastAddressReader ?? throw new ArgumentNullException("hostGroupBroadcastAddressReader");
        }

        /// <summary>
        /// Start subscribes PushJobsToHosts, and the combined delegate is then copied into the
        /// job's data map.
        /// </summary>
        private event PushPendingHandler PushPending;

        public void Start()
        {
            Log.Debug("Start Push Scheduler.");

            lock (lockObject)
            {
                // isStopped is cleared here and set in Stop, so the scheduled job does nothing
                // once stopped, even if a trigger is already firing.
                this.isStopped = false;
                PushPending += this.PushJobsToHosts;

                // A scheduler already registered under this name, for example from an earlier
                // Start, is shut down without waiting for its jobs before a new one is created
                // under the same name.
                this.pushScheduler = DirectSchedulerFactory.Instance.GetScheduler("PushScheduler").Result;

                if (this.pushScheduler != null)
                {
                    this.pushScheduler.Shutdown(waitForJobsToComplete: false).Wait();
                }

                // Uses an in-memory job store, so the job and trigger exist only while the process
                // runs.
                DirectSchedulerFactory.Instance.CreateScheduler("PushScheduler", "PushScheduler",
                    threadPool: new DefaultThreadPool(), jobStore: new RAMJobStore());

                this.pushScheduler = DirectSchedulerFactory.Instance.GetScheduler("PushScheduler").Result;
                this.pushScheduler.Start().Wait();

                IJobDetail job = new Quartz.Impl.JobDetailImpl(PushPendingJob.DefaultJobName, jobType: typeof(PushPendingJob));
                // Quartz cannot pass constructor arguments to PushPendingJob, so the callback
                // travels in the data map under HandlerName.
                job.JobDataMap.Add(new KeyValuePair<string, object>(PushPendingJob.HandlerName, this.PushPending));

                // Simple trigger with a one-minute interval and no end, so PushJobsToHosts keeps
                // running until the scheduler is shut down.
                ITrigger trigger = TriggerBuilder.Create()
                    .WithSimpleSchedule(x => x.WithIntervalInMinutes(1).RepeatForever())
                    .Build();

                this.pushScheduler.ScheduleJob(job, trigger).Wait();
            }
            Log.Debug("Push Scheduler started.");
        }

        public void Stop()
        {
            Log.Debug("Stop Push Scheduler.");
            // Set before taking the lock, so a run waiting on the lock or fired before shutdown
            // completes returns without pushing.
            this.isStopped = true;
            this.PushPending -= this.PushJobsToHosts;

            lock (lockObject)
            { 
                if (this.pushScheduler != null)
                {
                    this.pushScheduler.Shutdown().Wait();
                    // Cleared so a repeated Stop skips the shutdown.
                    this.pushScheduler = null;
                }
            }
            Log.Debug("Wake On Lan Scheduler stopped.");
        }

        public void WakeUpHosts(IEnumerable<int> hostIDs)
        {
            try
            {
                // Count() enumerates hostIDs. A null argument throws, and that exception is
                // wrapped as NetCimException below; an empty sequence does nothing.
                if (hostIDs.Count() > 0)
                {
                    // Host and broadcast-address lookups run here on the caller's thread, so their
                    // failures reach the caller. The push itself runs on a thread-pool task, and
                    // the method returns before any server is contacted.
                    IEnumerable<HostPushJob> hostPushJobs = this.CreateHostPushJobs(hostIDs);

                    Task.Run(() => this.ExecuteHostPushJobs(hostPushJobs));
                }
            }
            catch (NetCimException)
            {
                // NetCimException passes through unchanged, and any other exception is logged and
                // wrapped.
                throw;
            }
            catch (Exception exception)
            {
                Log.Error("Waking up hosts failed.", exception);
                throw new NetCimException("Waking up hosts failed.", exception);
            }
        }

        /// <summary>
        /// Deduplicates content servers by ID and sends each server one PushHosts call with every
        /// host that lists it. Example: host A on servers 1 and 2 and host B on server 2 give
        /// server 1 [A] and server 2 [A, B]. A failed call is logged as a warning and the other
        /// servers are still called.
        /// </summary>
        private void ExecuteHostPushJobs(IEnumerable<HostPushJob> hostPushJobs)
        {
            hostPushJobs
                .SelectMany(x => x.ContentServers)
                .GroupBy(x => (int?)x.ID)
                .Select(x => x.FirstOrDefault())
                .ToList()
                .ForEach(x =>
                {
                    List<HostPushJob> pushJobPerCs = hostPushJobs
                        .Where(y => y.ContentServers.Where(z => z.ID == x.ID).Any())
                        .Select(y => y).ToList();

                    if (pushJobPerCs.Count > 0)
                    {
                        // The proxy always targets port 80 on the server's InternalName.
                        ContentServer.Common.IContentServer contentServerProxy = this.contentServerProxyFactory
                            .CreateContentServerProxy(x.InternalName, 80);

                        try
                        {
                            Log.InfoFormat("Pushing hosts {0} from content server '{1}'.",
                                string.Join(", ", pushJobPerCs.Select(y => y.HostName)), x.InternalName);

                            contentServerProxy.PushHosts(pushJobPerCs.Select(pushJob => pushJob.HostPushConfiguration));
                        }
                        catch (Exception exception)
                        {
                            Log.Warn(string.Format("Could not push hosts {0} from content server '{1}'.",
                                string.Join(", ", pushJobPerCs.Select(y => y.HostName)), x.InternalName), exception);
                        }
                    }
                });
        }

        private void PushJobsToHosts()
        {
            lock (lockObject)
            {
                // Checked under the lock so a run that starts after Stop set the flag does
                // nothing.
                if (isStopped!=true)
                {
                    try
                    {
                        ListResult<HostJob> hostJobResult = GetHostJobs();
                        if (hostJobResult.Items.Count > 0)
                        {
                            // A host with several due jobs is looked up and pushed only once.
                            IEnumerable<HostPushJob> hostPushJobs = CreateHostPushJobs(
                                hostJobResult.Items.Select(x => x.HostID).Distinct());

                            this.ExecuteHostPushJobs(hostPushJobs);

                            // Runs after the push calls return. Per-server failures are only
                            // logged inside ExecuteHostPushJobs, so these jobs are marked pushed
                            // even when their server's call failed, and the PushedToHost filter
                            // then excludes them from later runs.
                            this.hostJobDataAccess.JobPushedToHost(hostJobResult.Items.Select(x => x.ID));
                        }
                    }
                    catch (NetCimException)
                    {
                        throw;
                    }
                    catch (Exception exception)
                    {
                        Log.Error("Push jobs to hosts failed.", exception);
                        throw new NetCimException("Push jobs to hosts failed.", exception);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a deferred query over ListHostNetworkInformation. Each entry gets the host's
        /// sequence names, every address of every interface configuration, one MAC per interface,
        /// and its group's enabled broadcast addresses.
        /// </summary>
        private IEnumerable<HostPushJob> CreateHostPushJobs(IEnumerable<int> hostIDs)
        {
            // For each host we need all content servers and all their network interfaces
            IEnumerable<int> uniqueHostIDs = hostIDs.Distinct();
            // Deferred, so GetHost runs once for each enumeration of hosts: once for the group IDs
            // and once for the broadcast dictionary.
            IEnumerable<Host> hosts = uniqueHostIDs.Select(x => this.hostReader.GetHost(x));
            List<int> uniqueHostGroupIDs = hosts.Select(host => host.HostGroupID).Distinct().Select(x => x).ToList();
            
            ICollection<HostGroupBroadcastAddress> hostGroupBroadcastAddresses = this.hostGroupBroadcastAddressReader.ListHostGroupBroadcastAddresses(
                    new HostGroupBroadcastAddressFilter {HostGroupIDs = uniqueHostGroupIDs, Enabled = true}, null, 0, 1000).Items;

            // Maps host ID to the enabled broadcast addresses of its host group. Example: hosts 5
            // and 6 in group 2 with addresses X and Y give {5: [X, Y], 6: [X, Y]}. A host whose
            // group has no enabled address has no key and ends up with empty
            // SubnetBroadcastAddresses.
            var hostBroadcastAddresses = hosts.SelectMany(
                host =>
                    hostGroupBroadcastAddresses
                        .Where(address => address.HostGroupID == host.HostGroupID)
                        .Select(x => new Tuple<int, IPAddress>(host.ID, x.BroadcastAddress)))
                .GroupBy(x => x.Item1)
                .ToDictionary(x => x.Key, x => x.Select(y => y.Item2));

            // Now create all HostPushJobs
            return this.hostReader.ListHostNetworkInformation(uniqueHostIDs).Select(
                hostNwInfo => new HostPushJob
                {
                    HostID = hostNwInfo.HostID,
                    HostName = hostNwInfo.HostName,
                    ContentServers = hostNwInfo.ContentServers,
                    HostPushConfiguration = new HostPushConfiguration
                    {
                        SequenceHostNames = hostNwInfo.HostSequenceNames.ToList(),
                        IPAddresses = hostNwInfo.NetworkInterfaces.SelectMany(nwInterface 
                            => nwInterface.Configurations.Select(nwConfig => nwConfig.Address)),
                        MacAddresses = hostNwInfo.NetworkInterfaces.Select(nwInterface 
                            => new ContentServer.Common.HostPushManagement.MacAddress(nwInterface.MacAddress.ToString())),
                        SubnetBroadcastAddresses = hostBroadcastAddresses
                            .Where(x => x.Key == hostNwInfo.HostID)
                            .SelectMany(x => x.Value)
                    }
                });
        }

        /// <summary>
        /// Takes the current UTC time on each call, so jobs become due as their available time
        /// passes between runs.
        /// </summary>
        private ListResult<HostJob> GetHostJobs()
        {
            HostJobFilter filter = new HostJobFilter
            {
                AvailableTimeTo         = DateTime.UtcNow,
                State                   = HostJobState.Pending,
                PushedToHost            = false,
                WakeOnLanEnabled        = true
            };
            return hostJobDataAccess.ListHostJobs(filter, null, 0, int.MaxValue);
        }

        private ListResult<NetworkInterface> GetNetworkInterfaces(IEnumerable<int> hostIDs)
        {
            var filter = new NetworkInterfaceFilter
            {
                HostIDs = hostIDs.ToList()
            };
            return networkInterfaceReader.ListNetworkInterfaces(filter, null, 0, int.MaxValue);
        }

        /// <summary>
        /// Quartz creates this class from its type on every trigger. It calls the stored handler
        /// synchronously on a scheduler thread and does nothing if the handler is missing.
        /// </summary>
        private class PushPendingJob : IJob
        {
            public const string HandlerName = "PushPendingHandler";
            public const string DefaultJobName = "PushEveryMinuteJob";

            public Task Execute(IJobExecutionContext context)
            {
                // A value under HandlerName that is not a PushPendingHandler would make this cast
                // throw.
                var handler = (PushPendingHandler)context.JobDetail.JobDataMap.Get(HandlerName);
                if (handler != null)
                {
                    handler();
                }
                return Task.CompletedTask;
            }
        }
    }

    /// <summary>
    /// Pairs a host's push configuration with the content servers that serve it.
    /// ExecuteHostPushJobs routes by ContentServers and logs by HostName.
    /// </summary>
    internal class HostPushJob
    {
        public int                                     HostID                { get; set; }
        public string                                  HostName              { get; set; }
        public HostPushConfiguration                   HostPushConfiguration { get; set; }
        public IEnumerable<Common.ContentServerManagement.ContentServer> ContentServers        { get; set; }
    }
}
