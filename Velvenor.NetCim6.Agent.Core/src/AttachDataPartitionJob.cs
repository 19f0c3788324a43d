/*
 * Scheduled job that mounts the configured data partition through the script environment. It reads
 * the configuration and the environment from its job data under the key constants it declares.
 */
using System;
using System.Threading.Tasks;
using Velvenor.NetCim6.Agent.Common;
using Quartz;
using System.Reflection;
using log4net;

namespace Velvenor.NetCim6.Agent.Core
{
    internal class AttachDataPartitionJob : IJob
    {
        public const string Name = "AttachDataPartitionJob";
        public const string DataPartitionParam = "DataPartitionParam";
        public const string ScriptEnvironmentParamName = "ScriptEnvironmentParamName";
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public Task Execute(IJobExecutionContext context)
        {
            try
            {
                Log.Debug("Attaching DataPartition");

                var config = context.JobDetail.JobDataMap.Get(DataPartitionParam) as NetCimConfig;
                var scriptEnvironment = (IScriptEnvironment)context.JobDetail.JobDataMap.Get(ScriptEnvironmentParamName);

                // Nothing is mounted when the configuration has no drive letter. Only a missing
                // configuration is logged.
                if (config != null)
                {
                    if (config.DataPartitionDriveLetter.HasValue)
                    {
                        // The drive letter is passed in its string form, along with the partition
                        // and volume paths.
                        scriptEnvironment.MountDataPartition(
                            config.DataPartitionPath,
                            config.DataPartitionVolumePath,
                            config.DataPartitionDriveLetter.Value.ToString()
                        );
                    }
                }
                else
                {
                    Log.Debug("No DataPartition defined.");
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, and the method still returns a completed task,
                // so the scheduler sees every run as finished.
                Log.Error("Attach DataPartition failed.", ex);
            }

            return Task.CompletedTask;
        }
    }
}
