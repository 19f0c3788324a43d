/*
 * Recurring job that asks the netCIM server whether this host has a pending job. If it does, the
 * job sets the netCIM boot entry for the next boot and schedules a restart. All inputs come from
 * the job data written by AgentServer, and a new server proxy is created on every run.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using Velvenor.NetCim6.Common.HostRuntimeManagement;
using Quartz;
using log4net;
using Velvenor.NetCim6.Agent.Common;

namespace Velvenor.NetCim6.Agent.Core
{
    internal class CheckForNewHostJobsJob : IJob
    {
        public const string Name = "CheckForNewHostJobsJob";
        public const string BiosGuidParamName = "BiosGuidParamName";
        public const string ProxyFactoryParamName = "ProxyFactoryParamName";
        public const string ScriptEnvironmentParamName = "ScriptEnvironmentParamName";
        public const string NetCimBootEntryNameParamName = "NetCimBootEntryNameParamName";
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public Task Execute(IJobExecutionContext context)
        {
            Log.Debug("Check for new host jobs.");

            try
            {
                var netCimBootEntryName = (string)context.JobDetail.JobDataMap.Get(NetCimBootEntryNameParamName);
                var workstationGuid = (Guid)context.JobDetail.JobDataMap.Get(BiosGuidParamName);
                var proxyFactory = (IProxyFactory)context.JobDetail.JobDataMap.Get(ProxyFactoryParamName);
                var scriptEnvironment = (IScriptEnvironment)context.JobDetail.JobDataMap.Get(ScriptEnvironmentParamName);

                Log.Debug("Connect to netCIM server.");
                // A new proxy is created for each run. The job status is looked up by the BIOS
                // GUID in its string form.
                IHostRuntimeManagerREST runtimeManager = proxyFactory.CreateHostRuntimeMangerProxy();

                // Check for pending jobs
                if (runtimeManager.GetJobStatus(workstationGuid.ToString()) == JobStatus.Pending)
                {
                    Log.Debug("Pending job available. Restart system.");

                    scriptEnvironment.SetTemporaryBootSequence(netCimBootEntryName);

                    // The /t 60 option delays the restart by 60 seconds, after the temporary boot
                    // sequence has been set.
                    Process.Start("shutdown", "/r /t 60 /c \"netCIM Job.\"");
                }
                else
                {
                    Log.Debug("No pending jobs.");
                }

                Log.Debug("Checking for new host jobs completed successfully.");
            }
            catch (Exception ex)
            {
                // Failures, including casts of missing job data, are only logged as warnings, so
                // the repeating trigger tries again at its next firing.
                Log.Warn("Error while checking for new host jobs.", ex);
            }

            return Task.CompletedTask;
        }
    }
}
