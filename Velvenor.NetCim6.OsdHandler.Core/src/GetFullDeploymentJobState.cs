using System;
using System.Reflection;
using Velvenor.NetCim6.Common.HostRuntimeManagement;
using log4net;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// Used when no local data exists: fetches the job for this machine's SMBIOS GUID and always
    /// forces a full rebuild.
    /// </summary>
    public class GetFullDeploymentJobState : AbstractState
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public GetFullDeploymentJobState()
            : base(State.GetFullDeploymentJob)
        {
        }

        protected override AbstractState DoNext(IHandlerEnvironment environment)
        {
            try
            {
                AbstractState nextState;

                IHostRuntimeManagerEx hostRuntimeManager = environment.HostRuntimeManager;
                var hostJobData = hostRuntimeManager.GetHostJobData(environment.SMBiosGuid);
                // A null host ID means the server does not know this machine, so it is registered
                // first.
                if (hostJobData.HostID != null)
                {
                    if (hostJobData.Job != null)
                    {
                        if (!hostJobData.JobAlreadyRunning.Value)
                        {
                            // A rapid recovery job needs a local deployment, which this path does
                            // not have, so it is rejected.
                            if (hostJobData.Job.Type == Common.HostJobManagement.HostJobType.RapidRecovery)
                            {
                                Log.ErrorFormat("Invalid job type '{0}'", hostJobData.Job.Type);
                                var error = new Error { Message = string.Format("Invalid job type '{0}'", hostJobData.Job.Type) };
                                nextState = new ClosingState(hostJobData.Job.HostID, error);
                            }
                            else
                            {
                                var fullDeploymentJob = hostJobData.Job as DeploymentJob;
                                // Rebuild is forced because there is nothing installed locally to
                                // update.
                                fullDeploymentJob.Rebuild = true;
                                nextState = new CreateTaskSequenceState(null, fullDeploymentJob);
                            }
                        }
                        else
                        {
                            Log.Error("Job already running");
                            var error = new Error { Message = "Job already running" };
                            nextState = new ClosingState(hostJobData.Job.HostID, error);
                        }
                    }
                    else
                    {
                        Log.Error("No job data available");
                        nextState = new ClosingState(new Error { Message = "No job data available" });
                    }
                }
                else
                {
                    Log.Debug("Unknown host.");
                    nextState = new RegisterHostState(environment.NetCimServerHostName, environment.NetCimServerPort, environment.SMBiosGuid);
                }

                return nextState;
            }
            catch (Exception exception)
            {
                Log.Error("GetFullDeploymentJobState failed", exception);
                return new ClosingState(new Error { Message = "GetFullDeploymentJobState failed", Exception = exception });
            }
        }
    }
}
