using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HostJobManagement;
using Velvenor.NetCim6.Common.HostRuntimeManagement;
using log4net;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// Builds the task queue for a full, update, recovery or boot image job; exactly one of newJob
    /// and newBootImageConfig is set, which each constructor enforces.
    /// </summary>
    public class CreateTaskSequenceState : AbstractState
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly DeploymentJob currentDeploymentJob;

        private readonly AbstractJob newJob;

        private readonly BootImageConfig newBootImageConfig;

        public CreateTaskSequenceState(DeploymentJob currentDeploymentJob, AbstractJob newJob)
            : base(State.CreateTaskSequence)
        {
            if (newJob == null)
            {
                throw new ArgumentNullException("newJob");
            }

            this.currentDeploymentJob = currentDeploymentJob;
            this.newJob = newJob;

            newBootImageConfig = null;
        }

        public CreateTaskSequenceState(DeploymentJob currentDeploymentJob, BootImageConfig newBootImageConfig)
            : base(State.CreateTaskSequence)
        {
            if (newBootImageConfig == null)
            {
                throw new ArgumentNullException("newBootImageConfig");
            }

            this.currentDeploymentJob = currentDeploymentJob;
            this.newJob = null;
            this.newBootImageConfig = newBootImageConfig;
        }

        /// <summary>
        /// Firmware type and architecture are read first because ValidateJob depends on both.
        /// </summary>
        protected override AbstractState DoNext(IHandlerEnvironment environment)
        {
            try
            {
                IScriptEnvironment scriptEnvironment = environment.ScriptEnvironment;

                environment.FirmwareType = scriptEnvironment.GetFirmwareType(environment.ExecContext);
                environment.ComputerArchitecture = scriptEnvironment.GetComputerArchitecture();
                IStorageManager storageManager = environment.StorageManager;
                ITaskFactory networkTaskFactory = environment.TaskFactory;
                IPackageAnalyser immPackageAnalyser = environment.PackageAnalyser;
                string packageDirectoryPath = environment.PackageDirectoryPath;

                if (newJob != null)
                {
                    ValidateJob(newJob, environment);

                    var taskSequence = CreateTasks(storageManager, networkTaskFactory, immPackageAnalyser, packageDirectoryPath);
                    // The host ID, name, job name and shutdown flag come from the new job, so
                    // RunTaskSequenceState can report against it.
                    return new RunTaskSequenceState(taskSequence, newJob.HostID, newJob.HostName, newJob.JobName, newJob.Shutdown);
                }
                else
                {
                    // Boot image path: one non-virtual package analysed with no target versions.
                    string packageLocalDirectoryPath = Path.Combine(packageDirectoryPath, newBootImageConfig.PackageReference.PackageID);
                    var packageReferenceItem = new PackageReferenceItem() { IsVirtualOS = false, TargetVersions = new List<int>(), PackageID = newBootImageConfig.PackageReference.PackageID, Revision = newBootImageConfig.PackageReference.Revision };
                    PackageAnalyseResult packageAnalyseResult = immPackageAnalyser.AnalysePackage(packageLocalDirectoryPath, packageReferenceItem);
                    if (packageAnalyseResult == null)
                    {
                        throw new Exception("Analyze packages failed");
                    }

                    // The current job is modified in place so that the stored job records the new
                    // boot image.
                    currentDeploymentJob.BootImage = newBootImageConfig;

                    var taskSequence = new TaskQueue();
                    List<AbstractTask> taskCollection = networkTaskFactory.CreateUpdateBootImageTasks(currentDeploymentJob, packageAnalyseResult);
                    taskSequence.RegisterTask(taskCollection.ToArray());

                    // Stored with an empty list of sequence configs, since a boot image update
                    // creates none.
                    storageManager.SetDeploymentJob(currentDeploymentJob, new List<DeploymentSequenceConfig>());

                    // No host ID is given, so ClosingState will report no job status for a boot
                    // image update.
                    return new RunTaskSequenceState(taskSequence, null, null, "Update Boot Image Job", false);
                }
            }
            catch (Exception exception)
            {
                Log.Error("CreateTaskSequenceState failed", exception);
                var error = new Error { Message = "CreateTaskSequenceState failed", Exception = exception };
                // Only a job-based run has a host ID to report the failure against.
                int? hostID = null;
                if (newJob != null)
                {
                    hostID = newJob.HostID;
                }

                return new ClosingState(hostID, error);
            }
        }

        /// <summary>
        /// Picks the task set from the job type; any type besides full deployment and rapid
        /// recovery throws.
        /// </summary>
        private ITaskQueue CreateTasks(IStorageManager storageManager, ITaskFactory taskFactory, IPackageAnalyser packageAnalyser, string packageDirectoryPath)
        {
            var hostJobType = newJob.Type;

            switch (hostJobType)
            {
                case HostJobType.Deployment:
                    var fullDeploymentJob = newJob as DeploymentJob;
                    IDeploymentJobHelper deploymentJobHelper = new DeploymentJobHelper();
                    IEnumerable<PackageReferenceItem> packageReferenceItems = deploymentJobHelper.ReadPackageReferenceItems(fullDeploymentJob);

                    // A full rebuild runs when asked for, when there is no stored job, or when
                    // either the stored or the new job uses native boot; otherwise only changes
                    // are applied.
                    if (fullDeploymentJob.Rebuild || currentDeploymentJob == null || currentDeploymentJob.NativeBootEnabled || fullDeploymentJob.NativeBootEnabled)
                    {
                        Log.Info("Creating full deployment task sequence.");
                        var taskqueue = new TaskQueue();

                        // The full path analyses packages without a local directory, while the
                        // update path below compares against packagesDirectoryPath.
                        PackageAnalyseResult packageAnalyseResult = packageAnalyser.AnalysePackages(packageReferenceItems);
                        if (packageAnalyseResult == null)
                        {
                            throw new Exception("Analyse packages failed");
                        }

                        var taskCollection = taskFactory.CreateFullDeploymentTasks(fullDeploymentJob, packageAnalyseResult);
                        taskqueue.RegisterTask(taskCollection.ToArray());

                        return taskqueue;
                    }
                    else
                    {
                        Log.Info("Creating update deployment task sequence.");
                        var taskqueue = new TaskQueue();

                        IDictionary<int, bool> deploymentSequenceStates = storageManager.GetDeploymentSequenceStates();

                        PackageAnalyseResult packageAnalyseResult = packageAnalyser.AnalysePackages(packageDirectoryPath, packageReferenceItems);
                        if (packageAnalyseResult == null)
                        {
                            throw new Exception("Analyse packages failed");
                        }

                        var taskCollection = taskFactory.CreateUpdateDeploymentTasks(currentDeploymentJob, fullDeploymentJob, deploymentSequenceStates, packageAnalyseResult);
                        taskqueue.RegisterTask(taskCollection.ToArray());

                        // The stored job keeps the config of each sequence that gets a finalize
                        // task, so later runs can compare against it.
                        IEnumerable<DeploymentSequenceConfig> deploymentSequenceConfigs = taskCollection.Where(x => x.Type == TaskType.FinalizeOsdSequence).Cast<FinalizeOsdSequenceTask>().Select(x => x.DeploymentSequenceConfig);
                        storageManager.SetDeploymentJob(fullDeploymentJob, deploymentSequenceConfigs);

                        return taskqueue;
                    }
                case HostJobType.RapidRecovery:
                    Log.Info("Creating rapid recovery task sequence.");
                    var rapidRecoveryJob = newJob as RapidRecoveryJob;
                    var taskSequence = new TaskQueue();
                    // A null list of sequence IDs is passed on as null, not as an empty array.
                    int[] deploymentSequenceIDs = rapidRecoveryJob.DeploymentSequenceIDs == null ? null : rapidRecoveryJob.DeploymentSequenceIDs.ToArray();
                    List<AbstractTask> tasks = taskFactory.CreateRapidRecoveryTasks(currentDeploymentJob, deploymentSequenceIDs);
                    taskSequence.RegisterTask(tasks.ToArray());

                    return taskSequence;
                default:
                    throw new ArgumentException(string.Format("Unknown Type '{0}'", newJob.Type));
            }
        }

        /// <summary>
        /// Only full deployment jobs with sequences are checked; any failure throws and is reported
        /// by DoNext through ClosingState.
        /// </summary>
        private void ValidateJob(AbstractJob job, IHandlerEnvironment environment)
        {
            if (job.Type == HostJobType.Deployment)
            {
                var fullDeploymentJob = job as DeploymentJob;
                if (fullDeploymentJob != null && fullDeploymentJob.Sequences != null)
                {
                    /*
                     * Validate hostname length.
                     */
                    IEnumerable<DeploymentSequenceConfig> wrongHostnames = fullDeploymentJob.Sequences.Where(x => x.HostName.Length > 15);
                    if (wrongHostnames.Any())
                    {
                        wrongHostnames.ToList().ForEach(x => Log.ErrorFormat("Hostname of OSD sequence '{0}' is too long.", x.Name));
                        throw new Exception(string.Format("Job Validation Error: Hostname of at least one OSD sequence is too long."));
                    }

                    /*
                     * Validate virtual OS OS architecture.
                     */
                    if (environment.FirmwareType == FirmwareType.Uefi)
                    {
                        var validOsArchitecture = environment.ComputerArchitecture == ComputerArchitecture.x64 ? OSArchitecture.x64 : OSArchitecture.x86;
                        IEnumerable<DeploymentSequenceConfig> invalidOsArchitectures = fullDeploymentJob.Sequences.Where(x => x.VirtualOS.OSArchitecture != validOsArchitecture);
                        if (invalidOsArchitectures.Any())
                        {
                            invalidOsArchitectures.ToList().ForEach(x => Log.ErrorFormat("vOS OS architecture of OSD sequence '{0}' does not match this computers architecture.", x.Name));
                            throw new Exception(string.Format("Job Validation Error: The vOS OS architecture of at least one OSD sequence does not match this computers architecture."));
                        }
                    }
                }
            }
        }
    }
}
