using System;
using System.Reflection;
using Velvenor.NetCim6.Common.BootImageManagement;
using Velvenor.NetCim6.Common.HostRuntimeManagement;
using log4net;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// Asks the server what to do with a machine that already has a stored deployment job.
    /// </summary>
    public class GetJobState : AbstractState
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly DeploymentJob currentDeploymentJob;

        public GetJobState(DeploymentJob currentDeploymentJob)
            : base(State.GetJob)
        {
            if (currentDeploymentJob == null)
            {
                throw new ArgumentNullException("currentDeploymentJob");
            }

            this.currentDeploymentJob = currentDeploymentJob;
        }

        protected override AbstractState DoNext(IHandlerEnvironment environment)
        {
            AbstractState nextState;
            try
            {
                Log.Debug("Start GetJobStatus");
                // A null status means the host is unknown to the server.
                JobStatus? jobStatus = environment.HostRuntimeManager.GetJobStatus(environment.SMBiosGuid.ToString());
                Log.DebugFormat("GetJobStatus done, {0}", jobStatus);
                if (jobStatus != null)
                {
                    if (jobStatus == JobStatus.NoJobs)
                    {
                        // NoJobs means nothing new: a non-native-boot machine recovers its stored
                        // sequence, a native-boot one closes.
                        if (!currentDeploymentJob.NativeBootEnabled)
                        {
                            nextState = new RecoverSequenceState(currentDeploymentJob, false);
                        }
                        else
                        {
                            nextState = new ClosingState();
                        }
                    }
                    else
                    {
                        // A new boot image is fetched only if the server offers one and the script
                        // reports it started locally.
                        bool isBootImageConfigStarted = jobStatus.Value == JobStatus.BootImageConfigAvailable && environment.ScriptEnvironment.CheckBootImageStartedLocally();

                        BootImageConfig newBootImageConfig = null;
                        if (isBootImageConfigStarted)
                        {
                            newBootImageConfig = GetBootImageConfig(environment.HostRuntimeManager, environment.SMBiosGuid);
                        }

                        // A boot image equal to the stored one, or none at all, falls through to
                        // normal job handling.
                        if ((newBootImageConfig != null && newBootImageConfig.Equals(currentDeploymentJob.BootImage)) || newBootImageConfig == null)
                        {
                            var hostJobData = environment.HostRuntimeManager.GetHostJobData(environment.SMBiosGuid);
                            var newJob = hostJobData.Job;
                            if (!hostJobData.JobAlreadyRunning.Value)
                            {
                                // Rapid recovery is refused on native boot machines.
                                if (currentDeploymentJob.NativeBootEnabled && newJob.Type == Common.HostJobManagement.HostJobType.RapidRecovery)
                                {
                                    Log.Error("Invalid job type");
                                    var error = new Error { Message = "Invalid job type" };
                                    nextState = new ClosingState(newJob.HostID, error);
                                }
                                else
                                {
                                    nextState = new CreateTaskSequenceState(currentDeploymentJob, newJob);
                                }
                            }
                            else
                            {
                                Log.Error("Job already running");
                                var error = new Error { Message = "Job already running" };
                                nextState = new ClosingState(newJob.HostID, error);
                            }
                        }
                        else
                        {
                            nextState = new CreateTaskSequenceState(currentDeploymentJob, newBootImageConfig);
                        }
                    }
                }
                else
                {
                    Log.Debug("Unknown host.");
                    nextState = new RegisterHostState(environment.NetCimServerHostName, environment.NetCimServerPort, environment.SMBiosGuid);
                }
            }
            catch (Exception exception)
            {
                // When the server cannot be reached, a non-native-boot machine continues offline
                // from its stored job; a native-boot one closes with the error.
                if (!currentDeploymentJob.NativeBootEnabled)
                {
                    Log.Warn("GetJobState failed. Offline mode.", exception);
                    nextState = new RecoverSequenceState(currentDeploymentJob, true);
                }
                else
                {
                    Log.Error("GetJobState failed", exception);
                    nextState = new ClosingState(new Error { Message = "GetJobState failed", Exception = exception });
                }
            }

            // Log upload starts for every outcome except recovery.
            if (!(nextState is RecoverSequenceState))
            {
                environment.LogAgent.Start(environment.SMBiosGuid);
            }

            return nextState;
        }

        /// <summary>
        /// Returns null when the host has no default boot image.
        /// </summary>
        private static BootImageConfig GetBootImageConfig(IHostRuntimeManagerEx hostRuntimeManager, Guid smBiosGuid)
        {
            Log.Debug("GetBootImageConfig");

            BootImageConfig bootImageConfig = null;
            BootImage bootImage = hostRuntimeManager.GetHostBootParams(smBiosGuid).DefaultBootImage;
            if (bootImage != null)
            {
                bootImageConfig = new BootImageConfig
                {
                    PackageReference = new PackageReference
                    {
                        PackageID = bootImage.Package.ID,
                        Revision = bootImage.Package.Revision
                    }
                };

                Log.DebugFormat("GetBootImageConfig PackageID='{0}', Revision='{1}'", bootImageConfig.PackageReference.PackageID, bootImageConfig.PackageReference.Revision);
            }
            else
            {
                Log.Debug("No BootImageConfig exists");
            }

            return bootImageConfig;
        }
    }
}
