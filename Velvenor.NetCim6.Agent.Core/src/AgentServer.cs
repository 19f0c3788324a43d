/*
 * Runs the agent's background work. The constructor builds an in-memory Quartz scheduler,
 * schedules jobs according to whether the OS installation sequence is complete, starts the
 * scheduler, and then starts a buffered log agent that ships entries from a local SQL CE database
 * to the server. The BIOS GUID and one proxy factory are shared by the scheduled jobs and the
 * remote log manager. Dispose stops the log agent first and then shuts the scheduler down.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Velvenor.NetCim6.Agent.Common;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Triggers;
using Quartz.Simpl;
using Quartz.Spi;
using Quartz.Util;
using log4net;
using System.IO;

namespace Velvenor.NetCim6.Agent.Core
{
    public class AgentServer : IAgentServer, IAgentServerLocal, IDisposable
    {
        /// <summary>
        /// Sets both the repeat period of the host-job check and the upper bound of its random
        /// first delay (10 minutes is 600 seconds). The same value is handed to the log agent as
        /// its check interval.
        /// </summary>
        private const int JobRequestIntervalInMinutes = 10;
        private const string LocalRecoveryJobFileNamePrefix = "recover_s";
        private const string LocalRecoveryJobFileExtension = ".dat";
        /// <summary>
        /// This boot entry is passed to SetTemporaryBootSequence before a reboot, both here and
        /// through the host-job check's job data.
        /// </summary>
        private const string NetCimBootEntryName = "netCIM";
        private readonly IScheduler taskScheduler;
        private readonly NetCimConfig netCimConfig;
        private readonly IScriptEnvironment scriptEnvironment;
        private readonly Type assignDataPartitionJobType;
        private readonly Type checkForNewHostJobsJobType;
        private readonly Type sendNetworkInterfacesJobType;
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private volatile bool disposed;
        private IBufferedLogAgent logAgent;

        public AgentServer(IScriptEnvironment scriptEnvironment, NetCimConfig netCimConfig) : this(scriptEnvironment, netCimConfig, typeof(AttachDataPartitionJob), typeof(CheckForNewHostJobsJob), typeof(SendNetworkInterfacesJob))
        {
        }

        internal AgentServer(IScriptEnvironment scriptEnvironment, NetCimConfig netCimConfig, Type assignDataPartitionJobType, Type checkForNewHostJobsJobType, Type sendNetworkInterfacesJobType)
        {
            if (netCimConfig == null)
            {
                throw new ArgumentNullException("netCimConfig");
            }

            if (scriptEnvironment == null)
            {
                throw new ArgumentNullException("scriptEnvironment");
            }

            if (assignDataPartitionJobType == null)
            {
                throw new ArgumentNullException("assignDataPartitionJobType");
            }

            if (checkForNewHostJobsJobType == null)
            {
                throw new ArgumentNullException("checkForNewHostJobsJobType");
            }

            if (sendNetworkInterfacesJobType == null)
            {
                throw new ArgumentNullException("sendNetworkInterfacesJobType");
            }

            this.netCimConfig = netCimConfig;
            this.scriptEnvironment = scriptEnvironment;
            this.assignDataPartitionJobType = assignDataPartitionJobType;
            this.checkForNewHostJobsJobType = checkForNewHostJobsJobType;
            this.sendNetworkInterfacesJobType = sendNetworkInterfacesJobType;

            // Setup Quartz scheduler.

            DirectSchedulerFactory.Instance.CreateScheduler(
                "AgentScheduler",
                "AgentScheduler",
                new DefaultThreadPool(),
                new RAMJobStore());

            // Blocks on the async lookup. The name must match the one passed to CreateScheduler
            // just above.
            taskScheduler = DirectSchedulerFactory.Instance.GetScheduler("AgentScheduler").Result;

            // Schedule jobs.

            var biosGuid = this.scriptEnvironment.GetSMBiosGuid();
            IProxyFactory proxyFactory = new ProxyFactory();
            // Jobs are added before the scheduler starts, so nothing runs until Start below.
            // Triggers without a start time fire as soon as the scheduler is running.
            ScheduleJobs(biosGuid, proxyFactory);

            // Start job execution.

            taskScheduler.Start().Wait();

            // Start log agent

            var logSource = new SqlCeLogSource(Path.Combine(Environment.ExpandEnvironmentVariables("%SYSTEMROOT%"), "NetCim", "Log", "Agent.sdf"));
            // The remote log manager reuses the jobs' proxy factory. If Agent.sdf does not exist,
            // the SqlCeLogSource above throws out of this constructor.
            IRemoteLogManager remoteLogManager = new RemoteLogManager(proxyFactory);
            logAgent = new BufferedLogAgent(logSource, remoteLogManager, "System", JobRequestIntervalInMinutes);
            // Starts the background thread that sends buffered entries tagged with the BIOS GUID
            // and the user name System.
            logAgent.Start(biosGuid);

            Log.Info("netCIM Agent started successfully.");
        }

        /// <summary>
        /// Fires the host-job check now rather than at its next 10-minute firing. The key matches
        /// the job name used in ScheduleCheckForNewHostJobsJob, which is scheduled only once the
        /// sequence is complete.
        /// </summary>
        public void Refresh()
        {
            Log.Debug("Force host job refresh.");

            JobKey jobKey = new JobKey(CheckForNewHostJobsJob.Name);
            taskScheduler.TriggerJob(jobKey).Wait();
        }

        public NetCimConfig GetNetCimConfig()
        {
            return netCimConfig;
        }

        /// <summary>
        /// Both configuration flags must be set. Each failed check throws its own AgentException
        /// code outside the try, so those codes reach the caller unchanged. Any failure inside the
        /// try becomes START_LOCAL_RAPID_RECOVERY_JOB_FAILED.
        /// </summary>
        public void RestartAndRecoverCurrentOsdSequence()
        {
            if (!netCimConfig.LocalRapidRecoveryEnabled)
            {
                Log.Error("Local rapid recovery is not enabled. Cannot start local rapid recovery job.");
                throw new AgentException("LOCAL_RAPID_RECOVERY_DISABLED");
            }

            if (!netCimConfig.VirtualOSBoot)
            {
                Log.Error("Local rapid recovery is not supported because this host uses native boot. Cannot start local rapid recovery job.");
                throw new AgentException("LOCAL_RAPID_RECOVERY_NOT_SUPPORTED");
            }

            Log.Debug("Start local rapid recovery job.");

            try
            {
                // Create job file based on the sequence ID
                var sequenceID = netCimConfig.SequenceID;
                // For SequenceID 42 the marker is recover_s42.dat, created empty in
                // %SYSTEMROOT%\netCIM\Tmp. Dispose closes its handle at once.
                var jobFileName = LocalRecoveryJobFileNamePrefix + sequenceID + LocalRecoveryJobFileExtension;
                File.Create(Path.Combine(Path.Combine(Environment.ExpandEnvironmentVariables("%SYSTEMROOT%"), "netCIM\\Tmp"), jobFileName)).Dispose();

                Log.InfoFormat("Local rapid recovery job prepared for sequence ID {0}. Restart system.", sequenceID);

                // The boot entry is set before the restart command so that the next boot goes to
                // netCIM. The /t 0 option restarts immediately.
                scriptEnvironment.SetTemporaryBootSequence(NetCimBootEntryName);
                Process.Start("shutdown", "/r /t 0 /c \"netCIM Job.\"");
            }
            catch (Exception ex)
            {
                Log.Error("Error starting local rapid recovery job.", ex);
                throw new AgentException("START_LOCAL_RAPID_RECOVERY_JOB_FAILED");
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Stops the log agent before the scheduler. A stop delay of 0 skips the log agent's wait
        /// for its buffer to drain, so it only signals termination and joins its thread.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                if (logAgent != null)
                {
                    int secondsToSleepBeforeStop = 0;
                    logAgent.Stop(secondsToSleepBeforeStop);
                    logAgent = null;
                }

                // Shutdown(true) waits for running jobs to finish, and Wait blocks Dispose until
                // then.
                if (taskScheduler != null)
                {
                    // Wait until recurring jobs have completed.

                    taskScheduler.Shutdown(true).Wait();
                }
            }

            disposed = true;
        }

        /// <summary>
        /// The completed branch schedules three jobs that talk to the server or configure the host.
        /// The provisioning branch schedules only the logon monitor.
        /// </summary>
        private void ScheduleJobs(Guid biosGuid, IProxyFactory proxyFactory)
        {
            // If the OS installation sequence is complete, the agent performs configuration tasks.
            // Otherwise not.

            if (netCimConfig.SequenceCompleted)
            {
                Log.Info("Sequence is completed.");

                ScheduleSendNetworkInterfacesJob(biosGuid, proxyFactory);
                ScheduleCheckForNewHostJobsJob(biosGuid, proxyFactory);
                ScheduleAttachDataPartitionJob();
            }
            else
            {
                Log.Info("Sequence is not completed. Provisioning mode.");

                // Logon monitoring

                ScheduleLogonMonitorJob();
            }
        }

        private void ScheduleLogonMonitorJob()
        {
            var jobDetail = new JobDetailImpl("LogonMonitorJob", typeof(LogonMonitorJob));
            // A trigger with no start time or schedule fires once, as soon as the scheduler runs.
            var trigger = TriggerBuilder.Create().Build();

            taskScheduler.ScheduleJob(jobDetail, trigger).Wait();
        }

        private void ScheduleCheckForNewHostJobsJob(Guid biosGuid, IProxyFactory proxyFactory)
        {
            // Random.Next excludes its upper bound, so the first check comes 30 to 599 seconds
            // after scheduling.
            int secondsUntilFirstRequest = new Random().Next(30, (int)new TimeSpan(0, JobRequestIntervalInMinutes, 0).TotalSeconds);
            Log.DebugFormat("Will first check for pending host job in {0} seconds.", secondsUntilFirstRequest);

            var jobDetail = new JobDetailImpl(CheckForNewHostJobsJob.Name, checkForNewHostJobsJobType);
            // The job reads these four entries back by the same key constants: the GUID as a Guid
            // and the boot entry name as a string.
            jobDetail.JobDataMap.Add(new KeyValuePair<string, object>(CheckForNewHostJobsJob.BiosGuidParamName, biosGuid));
            jobDetail.JobDataMap.Add(new KeyValuePair<string, object>(CheckForNewHostJobsJob.ProxyFactoryParamName, proxyFactory));
            jobDetail.JobDataMap.Add(new KeyValuePair<string, object>(CheckForNewHostJobsJob.ScriptEnvironmentParamName, scriptEnvironment));
            jobDetail.JobDataMap.Add(new KeyValuePair<string, object>(CheckForNewHostJobsJob.NetCimBootEntryNameParamName, NetCimBootEntryName));

            var trigger = TriggerBuilder.Create()
                .StartAt(DateBuilder.FutureDate(secondsUntilFirstRequest, IntervalUnit.Second))
                .WithSimpleSchedule(x => x.WithIntervalInMinutes(JobRequestIntervalInMinutes).RepeatForever())
                .Build();
            taskScheduler.ScheduleJob(jobDetail, trigger).Wait();
        }

        private void ScheduleSendNetworkInterfacesJob(Guid biosGuid, IProxyFactory proxyFactory)
        {
            // Fires once, 30 to 299 seconds after scheduling, with no repeat schedule.
            int secondsUntilFirstRequest = new Random().Next(30, 300);
            Log.DebugFormat("Will send network interface information in {0} seconds.", secondsUntilFirstRequest);

            var jobDetail = new JobDetailImpl(SendNetworkInterfacesJob.Name, sendNetworkInterfacesJobType);
            jobDetail.JobDataMap.Add(new KeyValuePair<string, object>(SendNetworkInterfacesJob.BiosGuidParamName, biosGuid));
            jobDetail.JobDataMap.Add(new KeyValuePair<string, object>(SendNetworkInterfacesJob.ProxyFactoryParamName, proxyFactory));

            var trigger = TriggerBuilder.Create()
                .StartAt(DateBuilder.FutureDate(secondsUntilFirstRequest, IntervalUnit.Second))
                .Build();
            taskScheduler.ScheduleJob(jobDetail, trigger).Wait();
        }

        private void ScheduleAttachDataPartitionJob()
        {
            // Receives the whole NetCimConfig under DataPartitionParam. The job reads the data
            // partition fields from it and fires once at scheduler start.
            var jobDetail = new JobDetailImpl(AttachDataPartitionJob.Name, assignDataPartitionJobType);
            jobDetail.JobDataMap.Add(new KeyValuePair<string, object>(AttachDataPartitionJob.DataPartitionParam, netCimConfig));
            jobDetail.JobDataMap.Add(new KeyValuePair<string, object>(AttachDataPartitionJob.ScriptEnvironmentParamName, scriptEnvironment));
            var trigger = TriggerBuilder.Create().Build();
            taskScheduler.ScheduleJob(jobDetail, trigger).Wait();
        }
    }
}
