/*
 * Wraps the core OSD handler state machine and turns its state and task callbacks into events for
 * a user interface. Init builds the server proxies, helpers and log agent into a
 * HandlerEnvironment, creates the handler and subscribes to its StartState and StateCompleted
 * events; ExecuteAsync then runs the handler with the stored context. Each started state is kept
 * in currentState, and the public IOsdHandlerService methods downcast it to pass user choices back
 * to the matching state. While the RunTaskSequence state is active, its task events are also
 * subscribed and turned into activity-list, activity-state and progress events. When the Closed
 * state completes, the service detaches from the handler and raises HandlerRunCompleted with the
 * final result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Threading.Tasks;
using log4net;
using Velvenor.NetCim6.Common.LogManagement;
using Velvenor.NetCim6.Common.PackageManagement;
using Velvenor.NetCim6.OsdHandler.BufferedLogging;
using Velvenor.NetCim6.OsdHandler.Configuration;
using Velvenor.NetCim6.OsdHandler.Core;
using Velvenor.NetCim6.OsdHandler.Model;
using DeploymentJob = Velvenor.NetCim6.Common.HostRuntimeManagement.DeploymentJob;
using FirmwareType = Velvenor.NetCim6.OsdHandler.Model.FirmwareType;

namespace Velvenor.NetCim6.OsdHandler.Service
{
    public class OsdHandlerService : IOsdHandlerService
    {
        /// <summary>
        /// Logger named after the declaring type, used by the public methods to report calls made
        /// while the handler is in the wrong state.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Created by Init and run by ExecuteAsync, so Init has to be called first.
        /// </summary>
        private IOsdHandler handler;
        /// <summary>
        /// Stored by Init and handed to handler.Run by ExecuteAsync.
        /// </summary>
        private ExecContext context;
        /// <summary>
        /// Set when the RunTaskSequence state starts and cleared when it completes.
        /// OnHandlerActivitiesLoaded does nothing while it is null.
        /// </summary>
        private RunTaskSequenceState runTaskSequenceState;
        /// <summary>
        /// Taken from the RunTaskSequence state when it starts and reused when TaskCompleted has to
        /// republish the whole activity list.
        /// </summary>
        private string jobName;
        /// <summary>
        /// Set when the RestoreData state completes; gates the JobState events raised for the
        /// RecoverSequence and ShowRecoveryMenu states.
        /// </summary>
        private bool currentDeploymentJobIsValid;
        /// <summary>
        /// Makes the status info event fire only for the first task that starts; nothing here sets
        /// it back to false.
        /// </summary>
        private bool firstTaskStarted;
        /// <summary>
        /// The state most recently passed to StartState. It is not cleared when a state completes,
        /// so the public methods act on whichever state started last.
        /// </summary>
        private AbstractState currentState;

        public OsdHandlerService() {}

        public event EventHandler<HandlerActivitiesLoadedEventArgs> HandlerActivitiesLoaded;
        public event EventHandler<HandlerRunCompletedEventArgs> HandlerRunCompleted;
        public event EventHandler<HandlerStateEventArgs> HandlerStateChanged;
        public event EventHandler<HandlerActivityStateChangedEventArgs> HandlerActivityStateChanged;
        public event EventHandler<HandlerShowBootMenuEventArgs> HandlerShowBootMenu;
        public event EventHandler<HandlerRegisterHostEventArgs> HandlerShowHostRegistrationDialog;
        public event EventHandler<HandlerActivityProgressChangedEventArgs> HandlerActivityProgressChanged;
        public event EventHandler<HandlerJobStateChangedEventArgs> HandlerJobStateChanged;
        public event EventHandler<HandlerStatusInfoEventArgs> HandlerStatusInfoChanged; 

        /// <summary>
        /// Runs the blocking handler.Run on a thread-pool task so the caller's thread stays free.
        /// The returned task completes when Run returns, and an exception thrown by Run is rethrown
        /// at the await.
        /// </summary>
        public async Task ExecuteAsync()
        {
            await Task.Run(() => handler.Run(context));
        }

        /// <summary>
        /// Resets the per-run fields, builds every dependency the handler needs and subscribes to
        /// its state events. No server call is made here; the proxies only receive their connection
        /// settings.
        /// </summary>
        public void Init(OsdHandlerSection config, ExecContext context)
        {
            this.context = context;
            this.runTaskSequenceState = null;
            this.jobName = string.Empty;
            this.currentDeploymentJobIsValid = false;

            // A rooted script path is used as it is. A relative one is resolved against the
            // application base directory, so "Scripts" becomes a Scripts folder next to the
            // executable.
            string packagePath = Path.IsPathRooted(config.Scripts.Path)
                ? config.Scripts.Path
                : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, config.Scripts.Path);

            IScriptEnvironment scriptEnvironment = new ScriptEnvironment(packagePath);

            // Server address and credentials come from configuration. The password stays a
            // SecureString and is passed to the factory in that form.
            string netCimServerAddress = config.NetCimServer.Address.HostName;
            int netCimServerPort = config.NetCimServer.Address.Port;
            string netCimServerUserName = config.NetCimServer.Credential.UserName;
            SecureString netCimServerPassword = config.NetCimServer.Credential.SecurePassword;
            
            // This single factory is shared by the host runtime, package and log manager proxies,
            // so all three use the same server and credentials.
            INetCimServerProxyFactory storageManagerServerProxyFactory = new NetCimServerProxyFactory(netCimServerAddress,
                                                                                                      netCimServerPort,
                                                                                                      netCimServerUserName,
                                                                                                      netCimServerPassword);

            // The same retry count and timeout are given to all three proxies built below.
            int retryCount = 6;
            int retryTimeout = 5000;

            IHostRuntimeManagerEx hostRuntimeManager = new HostRuntimeManagerProxy(storageManagerServerProxyFactory,
                                                                                   retryCount,
                                                                                   retryTimeout);

            IPackageManager packageManager = new PackageManagerProxy(storageManagerServerProxyFactory,
                                                                     retryCount,
                                                                     retryTimeout);


            // One FileSystemHelper instance is shared by the package analyser and the storage
            // manager.
            IFileSystemHelper fileSystemHelper = new FileSystemHelper();
            IWindowsRegistryHelper windowsRegistryHelper = new WindowsRegistryHelper();
            IResourceReader resourceReader = new ResourceReader();
            IPackageAnalyser packageAnalyzer = new PackageAnalyser(fileSystemHelper, resourceReader, packageManager);
            IStorageManager storageManager = new FileSystemStorageManager(fileSystemHelper);

            ITaskFactory taskFactory = new Core.TaskFactory();
            
            // Passed to the LogAgent together with the server user name and the log manager proxy.
            int bufferSize = 10000;

            ILogManager logManager = new LogManagerProxy(storageManagerServerProxyFactory,
                                                         retryCount,
                                                         retryTimeout);

            ILogAgent logAgent = new LogAgent(netCimServerUserName, bufferSize, logManager);

            // Bundles every service the core handler uses. The server host name and port are
            // passed here as well as to the proxy factory, and ManualProcessing is fixed to false.
            var handlerEnvironment = new HandlerEnvironment
            {
                PackageAnalyser = packageAnalyzer,
                FileSystemHelper = fileSystemHelper,
                WindowsRegistryHelper = windowsRegistryHelper,
                ScriptEnvironment = scriptEnvironment,
                HostRuntimeManager = hostRuntimeManager,
                StorageManager = storageManager,
                TaskFactory = taskFactory,
                LogAgent = logAgent,
                NetCimServerHostName = config.NetCimServer.Address.HostName,
                NetCimServerPort = config.NetCimServer.Address.Port,
                ManualProcessing = false
            };

            // The subscriptions are made here, before ExecuteAsync runs the handler, so the first
            // state it starts is already seen. Both are removed again when the Closed state
            // completes.
            handler = new Core.OsdHandler(handlerEnvironment);
            handler.StartState += StartState;
            handler.StateCompleted += StateCompleted;
        }

        /// <summary>
        /// Records the new state, raises any event specific to it, and always ends by raising
        /// HandlerStateChanged, so subscribers get, for example, the activity list before the state
        /// change.
        /// </summary>
        private void StartState(object sender, StartStateEventArgs e)
        {
            this.currentState = e.State;

            switch (e.State.State)
            {
                case State.RunTaskSequence:
                    // Task events are subscribed before the activity list is published.
                    // OnHandlerActivitiesLoaded needs runTaskSequenceState set, so this assignment
                    // has to come before the call.
                    this.runTaskSequenceState = currentState as RunTaskSequenceState;
                    this.runTaskSequenceState.StartTask += StartTask;
                    this.runTaskSequenceState.TaskCompleted += TaskCompleted;
                    this.runTaskSequenceState.TaskProgressChanged += TaskProgressChanged;
                    this.jobName = this.runTaskSequenceState.JobName;
                    this.OnHandlerActivitiesLoaded(jobName);
                    break;

                // JobState events are raised only when the RestoreData step found a job with
                // complete sequences; otherwise these states start without one.
                case State.RecoverSequence:
                    if (this.currentDeploymentJobIsValid)
                    {
                        OnHandlerJobStateChanged(JobState.AutoRecovery);
                    }
                    break;

                case State.ShowRecoveryMenu:
                    if (this.currentDeploymentJobIsValid)
                    {
                        OnHandlerJobStateChanged(JobState.NoJob);
                    }
                    break;

                // Opens the registration dialog with the server address and the SMBIOS GUID from
                // the state. The dialog's answer comes back through HostRegistrationClosed, which
                // calls Continue on this state.
                case State.RegisterHost:
                    var state = currentState as RegisterHostState;
                    OnHandlerShowHostRegistrationDialog(state.NetCimServerHostName, state.NetCimServerPort, state.SMBiosGuid);
                    break;
            }

            OnHandlerStateChanged(e.State.State);
        }

        /// <summary>
        /// Handles the end of a state. Unlisted states need no clean-up and produce no event here.
        /// </summary>
        private void StateCompleted(object sender, StateCompletedEventArgs e)
        {
            switch (e.State.State)
            {

                // Listed explicitly, but completing the recovery menu needs no action.
                case State.ShowRecoveryMenu:
                    break;

                // The job counts as valid only if RestoreData found a current job and its
                // sequences are complete. Only then is the boot menu shown, in JobCheck state,
                // with the job's host name.
                case State.RestoreData:
                    var restoreDataState = currentState as RestoreDataState;
                    this.currentDeploymentJobIsValid = restoreDataState.CurrentDeploymentJob != null && restoreDataState.SequencesAreComplete;

                    if (this.currentDeploymentJobIsValid)
                    {
                        OnHandlerShowBootMenu(restoreDataState.CurrentDeploymentJob,
                                              restoreDataState.PackagePath,
                                              JobState.JobCheck,
                                              restoreDataState.CurrentDeploymentJob.HostName);
                    }

                    break;

                // Removes the task subscriptions and clears the field, so a later RunTaskSequence
                // start subscribes afresh and OnHandlerActivitiesLoaded does nothing in between.
                case State.RunTaskSequence:
                    this.runTaskSequenceState.TaskProgressChanged -= TaskProgressChanged;
                    this.runTaskSequenceState.TaskCompleted -= TaskCompleted;
                    this.runTaskSequenceState.StartTask -= StartTask;
                    this.runTaskSequenceState = null;
                    break;

                // A non-null error on the Closed state means the run failed. The service detaches
                // from the handler before raising HandlerRunCompleted, so it gets no later
                // callbacks from this handler.
                case State.Closed:

                    var closedState = e.State as ClosedState;

                    var activityState = closedState.Error != null
                                            ? HandlerActivityState.CompletedError
                                            : HandlerActivityState.CompletedSuccess;

                    this.handler.StartState -= StartState;
                    this.handler.StateCompleted -= StateCompleted;

                    OnHandlerRunCompleted(activityState, closedState.Error, closedState.Shutdown);

                    break;
            }
        }

        /// <summary>
        /// On the first task only, publishes the firmware type and host name of the running
        /// sequence; for every task it marks the activity with that ID as in progress.
        /// </summary>
        private void StartTask(object sender, StartTaskEventArgs e)
        {
            if (!firstTaskStarted)
            {
                firstTaskStarted = true;
                OnHandlerStatusInfoChanged(GetFirmwareType(runTaskSequenceState.FirmwareType), runTaskSequenceState.HostName);
            }

            OnHandlerActivityStateChanged(e.Task.ID, HandlerActivityState.InProgress);
        }

        /// <summary>
        /// Looks up the finished task by ID in the current queue and reports its mapped state. If
        /// the ID is no longer in the queue, the whole activity list is republished under the same
        /// job name.
        /// </summary>
        private void TaskCompleted(object sender, TaskCompletedEventArgs e)
        {
            TaskInfo taskInfo = runTaskSequenceState.ITaskQueue.ListTasks().Where(x => x.Task.ID == e.Task.ID).FirstOrDefault();

            if (taskInfo != null)
            {
                OnHandlerActivityStateChanged(e.Task.ID, GetActivityState(taskInfo.State));
            }
            else
            {
                OnHandlerActivitiesLoaded(jobName);
            }
        }

        private void TaskProgressChanged(object sender, TaskProgressChangedEventArgs e)
        {
            // Only valid if task type is package download and current step is Step 2
            if (e.Task.Type == TaskType.DownloadPackages && e.TaskStepNumber == 2)
            {
                // The percentage is reported against a fixed maximum of 100; a value of 45 becomes
                // 45 of 100. The extended values are passed through unchanged.
                OnHandlerActivityProgressChanged(e.Task.ID, 100, e.Percentage, e.ExtendedValues);
            }
        }

        /// <summary>
        /// Builds one activity per TaskInfo, in queue order. Most task types get a fixed label;
        /// tasks tied to a sequence put the sequence config name first. For example, sequence
        /// "Base" with action "Drivers" becomes "Base - Deploy Action: Drivers".
        /// </summary>
        private List<HandlerActivity> GetActivityList(IEnumerable<TaskInfo> tasks)
        {
            var activities = new List<HandlerActivity>();

            foreach (TaskInfo taskInfo in tasks)
            {
                HandlerActivity activity = null;

                // The enum name is the label used for any task type the switch does not list.
                string displayName = taskInfo.Task.Type.ToString();

                switch (taskInfo.Task.Type)
                {
                    case TaskType.CompleteSetupOsdSequence:
                        activity = new HandlerActivity();
                        var completeSetupDeploymentSequenceTask = taskInfo.Task as CompleteSetupOsdSequenceTask;
                        displayName = string.Format("{0} - Complete OSD Sequence Setup", completeSetupDeploymentSequenceTask.DeploymentSequenceConfig.Name);
                        break;

                    case TaskType.CopyBinaries:
                        activity = new HandlerActivity();
                        displayName = "Copy netCIM Files";
                        break;

                    case TaskType.CreateFinalBootManagerConfig:
                        activity = new HandlerActivity();
                        displayName = "Configure Boot Manager";
                        break;

                    // The only task type that gets the HandlerActivityDownload subtype, and the
                    // only one that TaskProgressChanged reports progress for.
                    case TaskType.DownloadPackages:
                        activity = new HandlerActivityDownload();
                        displayName = "Download Packages";
                        break;

                    case TaskType.FinalizeOsdSequence:
                        activity = new HandlerActivity();
                        var finalizeDeploymentSequenceTask = taskInfo.Task as FinalizeOsdSequenceTask;
                        displayName = string.Format("{0} - Finalize OSD Sequence", finalizeDeploymentSequenceTask.DeploymentSequenceConfig.Name);
                        break;

                    case TaskType.PrepareBootFiles:
                        activity = new HandlerActivity();
                        displayName = "Prepare Boot Manager Files";
                        break;

                    case TaskType.PrepareDisk:
                        activity = new HandlerActivity();
                        displayName = "Prepare Disk";
                        break;

                    case TaskType.PrepareOsdSequence:
                        activity = new HandlerActivity();
                        var prepareDeploymentSequenceTask = taskInfo.Task as PrepareOsdSequenceTask;
                        displayName = string.Format("{0} - Prepare OSD Sequence", prepareDeploymentSequenceTask.DeploymentSequenceConfig.Name);
                        break;

                    case TaskType.RecoverSequence:
                        activity = new HandlerActivity();
                        var recoverSequenceTask = taskInfo.Task as RecoverSequenceTask;
                        displayName = string.Format("{0} - Recover OSD Sequence", recoverSequenceTask.DeploymentSequenceConfig.Name);
                        break;

                    case TaskType.RunDeploymentAction:
                        activity = new HandlerActivity();
                        var runDeploymentActionTask = taskInfo.Task as RunDeploymentActionTask;
                        displayName = string.Format("{0} - Deploy Action: {1}", runDeploymentActionTask.DeploymentSequenceConfig.Name, runDeploymentActionTask.DeploymentActionConfig.Name);
                        break;

                    case TaskType.SetupOsdSequence:
                        activity = new HandlerActivity();
                        var setupDeploymentSequenceTask = taskInfo.Task as SetupOsdSequenceTask;
                        displayName = string.Format("{0} - Setup OSD Sequence", setupDeploymentSequenceTask.DeploymentSequenceConfig.Name);
                        break;
                    case TaskType.CreateDataPartition:
                        activity = new HandlerActivity();
                        var createDataPartition = taskInfo.Task as CreateDataPartitionTask;
                        displayName = string.Format("{0} - Create data partition disk", createDataPartition.DeploymentSequenceConfig.Name);
                        break;
                    case TaskType.CleanupDataPartition:
                        activity = new HandlerActivity();
                        var cleanupDataPartition = taskInfo.Task as CleanupDataPartitionTask;
                        displayName = string.Format("{0} - Cleanup data partition disk", cleanupDataPartition.DeploymentSequenceConfig.Name);
                        break;
                    case TaskType.CleanupOsdSequence:
                        activity = new HandlerActivity();
                        var cleanupDeploymentSequence = taskInfo.Task as CleanupOsdSequenceTask;
                        displayName = string.Format("{0} - Cleanup OSD sequence", cleanupDeploymentSequence.DeploymentSequenceConfig.Name);
                        break;
                    case TaskType.SetTemporaryBootSequence:
                        activity = new HandlerActivity();
                        displayName = "Set temporary boot sequence";
                        break;
                    // User logon tasks also append the logon name after the sequence name.
                    case TaskType.PrepareUserLogon:
                        activity = new HandlerActivity();
                        var prepareUserLogonCreationTask = taskInfo.Task as PrepareUserLogonTask;
                        displayName = string.Format("{0} - Prepare user logon: {1}", prepareUserLogonCreationTask.DeploymentSequenceConfig.Name, prepareUserLogonCreationTask.UserLogonName);
                        break;
                    case TaskType.FinalizeUserLogon:
                        activity = new HandlerActivity();
                        var finalizeUserLogonCreationTask = taskInfo.Task as FinalizeUserLogonTask;
                        displayName = string.Format("{0} - Finalize user logon: {1}", finalizeUserLogonCreationTask.DeploymentSequenceConfig.Name, finalizeUserLogonCreationTask.UserLogonName);
                        break;
                    case TaskType.ConfigureUserAutoLogon:
                        activity = new HandlerActivity();
                        var autoLogonTask = taskInfo.Task as ConfigureUserAutoLogonTask;
                        displayName = string.Format("{0} - Configure auto logon for user: {1}", autoLogonTask.DeploymentSequenceConfig.Name, autoLogonTask.UserLogonName);
                        break;
                    // Unlisted task types get a plain activity whose label is the enum name set
                    // above.
                    default:
                        activity = new HandlerActivity();
                        break;
                }

                // The task ID becomes the activity ID, so later state and progress events, which
                // carry the task ID, match this entry.
                activity.ID = taskInfo.Task.ID;
                activity.DisplayName = displayName;
                activity.State = GetActivityState(taskInfo.State);

                activities.Add(activity);
            }

            return activities;
        }

        /// <summary>
        /// Maps a task state to an activity state: Pending gives None, Failed gives CompletedError,
        /// Completed gives CompletedSuccess, and any other value also gives None. InProgress is
        /// never produced here; StartTask sets it directly.
        /// </summary>
        private HandlerActivityState GetActivityState(TaskState taskState)
        {
            HandlerActivityState activityState = HandlerActivityState.None;

            switch (taskState)
            {
                case TaskState.Pending:
                    activityState = HandlerActivityState.None;
                    break;

                case TaskState.Failed:
                    activityState = HandlerActivityState.CompletedError;
                    break;

                case TaskState.Completed:
                    activityState = HandlerActivityState.CompletedSuccess;
                    break;

            }

            return activityState;
        }

        /// <summary>
        /// Converts the core firmware enum to the model enum, which has the same name. Legacy and
        /// Uefi map one to one; any other value becomes Unknown.
        /// </summary>
        private FirmwareType GetFirmwareType(Core.FirmwareType firmwareType)
        {
            FirmwareType model = FirmwareType.Unknown;

            switch (firmwareType)
            {
                case Core.FirmwareType.Legacy:
                    model = FirmwareType.Legacy;
                    break;
                case Core.FirmwareType.Uefi:
                    model = FirmwareType.Uefi;
                    break;
            }

            return model;
        }

        #region Private Methods

        /// <summary>
        /// Publishes the full activity list of the running task sequence. It does nothing when no
        /// RunTaskSequence state is active. The list is built before checking for subscribers.
        /// </summary>
        private void OnHandlerActivitiesLoaded(string jobName)
        {
            if (this.runTaskSequenceState != null)
            {
                List<HandlerActivity> activities = this.GetActivityList(this.runTaskSequenceState.ITaskQueue.ListTasks());

                // The delegate is copied to a local, so an unsubscribe between the null check and
                // the call cannot make the call hit null. The same pattern is used in every raiser
                // below.
                var handler = HandlerActivitiesLoaded;
                if (handler != null)
                {
                    var eventArgs = new HandlerActivitiesLoadedEventArgs
                        {
                            Activities = activities,
                            JobName = jobName
                        };

                    handler(this, eventArgs);
                }
            }
        }

        /// <summary>
        /// Raised once per service instance, from the first StartTask, with the firmware type and
        /// host name of the running sequence.
        /// </summary>
        private void OnHandlerStatusInfoChanged(FirmwareType firmwareType, string hostName)
        {
            var handler = HandlerStatusInfoChanged;
            if (handler != null)
            {
                var eventArgs = new HandlerStatusInfoEventArgs()
                    {
                        FirmwareType = firmwareType,
                        HostName = hostName
                    };

                handler(this, eventArgs);
            }
        }

        /// <summary>
        /// Carries only the activity ID and its new state; subscribers match it against the list
        /// from HandlerActivitiesLoaded.
        /// </summary>
        private void OnHandlerActivityStateChanged(Guid id, HandlerActivityState state)
        {
            var handler = HandlerActivityStateChanged;
            if (handler != null)
            {
                var eventArgs = new HandlerActivityStateChangedEventArgs()
                    {
                        ID = id,
                        State = state
                    };

                handler(this, eventArgs);
            }
        }

        /// <summary>
        /// Raised only from StartState, and only when the restored deployment job is valid.
        /// </summary>
        private void OnHandlerJobStateChanged(JobState jobState)
        {
            var handler = HandlerJobStateChanged;
            if (handler != null)
            {
                var eventArgs = new HandlerJobStateChangedEventArgs()
                    {
                        JobState = jobState
                    };

                handler(this, eventArgs);
            }
        }

        /// <summary>
        /// Raised only for DownloadPackages tasks at step 2, always with a maximum of 100.
        /// </summary>
        private void OnHandlerActivityProgressChanged(Guid id, int progressMaxValue, int progressCurrentValue, IDictionary<string, string> extendedValues)
        {
            var handler = HandlerActivityProgressChanged;
            if (handler != null)
            {
                var eventArgs = new HandlerActivityProgressChangedEventArgs()
                    {
                        ID = id,
                        ProgressMaxValue = progressMaxValue,
                        ProgressCurrentValue = progressCurrentValue,
                        ExtendedValues = extendedValues
                    };

                handler(this, eventArgs);
            }
        }

        /// <summary>
        /// Carries the server host name and port and the SMBIOS GUID taken from the RegisterHost
        /// state.
        /// </summary>
        private void OnHandlerShowHostRegistrationDialog(string netCimServerHostName, int netCimServerPort, Guid smBiosGuid)
        {
            var handler = HandlerShowHostRegistrationDialog;
            if (handler != null)
            {
                var eventArgs = new HandlerRegisterHostEventArgs
                {
                    NetCimServerHostName = netCimServerHostName,
                    NetCimServerPort = netCimServerPort,
                    SMBiosGuid = smBiosGuid
                };

                handler(this, eventArgs);
            }
        }

        /// <summary>
        /// Final event of a run. It is raised after the service has detached from the handler and
        /// includes the shutdown flag from the Closed state.
        /// </summary>
        private void OnHandlerRunCompleted(HandlerActivityState state, Error error, bool shutdown)
        {
            var handler = this.HandlerRunCompleted;
            if (handler != null)
            {
                var eventArgs = new HandlerRunCompletedEventArgs()
                    {
                        State = state,
                        Error = error,
                        Shutdown = shutdown
                    };

                handler(this, eventArgs);
            }
        }

        /// <summary>
        /// Converts each sequence of the deployment job into an OsdSequence for the menu, but only
        /// when there is a subscriber. It also passes the job's boot menu timeout and host password
        /// hash.
        /// </summary>
        private void OnHandlerShowBootMenu(DeploymentJob currentDeploymentJob, string packagePath, JobState jobState, string hostName)
        {
            var handler = HandlerShowBootMenu;
            if (handler != null)
            {
                var sequences = new List<OsdSequence>();
                foreach (var sequence in currentDeploymentJob.Sequences)
                {
                    string packageID = sequence.VirtualOS.PackageReference.PackageID;
                    int version = sequence.VirtualOS.PackageReference.Version;
                    // The package folder is the restore package path joined with the package ID,
                    // so "D:\Packages" and "P1" give "D:\Packages\P1".
                    string path = Path.Combine(packagePath, packageID);

                    // LastRapidRecoveryTime is left null here; GetSequenceRecoveryTime can work it
                    // out from the same path, version and ID.
                    var deploymentSequence = new OsdSequence()
                    {
                        ID = sequence.ID,
                        Name = sequence.Name,
                        LastRapidRecoveryTime = null,
                        VirtualOSPackagePath = path,
                        Version = version
                    };

                    sequences.Add(deploymentSequence);
                }

                var eventArgs = new HandlerShowBootMenuEventArgs()
                    {
                        OsdSequences = sequences,
                        BootMenuTimeout = currentDeploymentJob.BootMenuTimeout,
                        HostManagementPasswordHash = currentDeploymentJob.HostPasswordHash,
                        JobState = jobState,
                        HostName = hostName
                    };

                handler(this, eventArgs);
            }
        }

        /// <summary>
        /// Raised from StartState for every state, after any state-specific event.
        /// </summary>
        private void OnHandlerStateChanged(State state)
        {
            var handler = HandlerStateChanged;

            if (handler != null)
            {
                var eventArgs = new HandlerStateEventArgs()
                    {
                        State = state
                    };

                handler(this, eventArgs);
            }
        }

        #endregion

        #region IOsdHandlerService Members

        /// <summary>
        /// Passes the user's choice from the registration dialog to the waiting RegisterHost state.
        /// If another state is current, the call is only logged and nothing is thrown.
        /// </summary>
        public void HostRegistrationClosed(bool startDeployment)
        {
            var registerHostState = currentState as RegisterHostState;
            if (registerHostState != null)
            {
                registerHostState.Continue(startDeployment);
            }
            else
            {
                Log.Error("Complete host registration failed. CurrentState is not RegisterHostState");
            }
        }

        /// <summary>
        /// Returns the recovery menu state's own result. If the current state is not the recovery
        /// menu, it logs an error and returns false.
        /// </summary>
        public bool RecoverSequence(int sequenceID)
        {
            var showRecoveryMenuState = currentState as ShowRecoveryMenuState;
            if (showRecoveryMenuState != null)
            {
                return showRecoveryMenuState.RecoverSequence(sequenceID);
            }

            Log.Error("Recover sequence failed. CurrentState is not ShowRecoveryMenuState");
            return false;
        }

        /// <summary>
        /// Forwards the chosen sequence ID to the recovery menu state. If another state is current,
        /// the call is only logged.
        /// </summary>
        public void SetBootSequence(int sequenceID)
        {
            var showRecoveryMenuState = currentState as ShowRecoveryMenuState;
            if (showRecoveryMenuState != null)
            {
                showRecoveryMenuState.SetTemporaryBootSequence(sequenceID);
            }
            else
            {
                Log.Error("Set boot sequence failed. CurrentState is not ShowRecoveryMenuState");
            }
        }
       
        /// <summary>
        /// Uses the creation time of the sequence's work disk, which a recovery recreates, as the time of its
        /// recovery snapshot. Any exception is logged and gives null.
        /// </summary>
        public DateTime? GetSequenceRecoveryTime(OsdSequence sequence)
        {
            DateTime? time = null;
            try
            {
                // The work disk path is built from the package path, version, sequence ID and the
                // Work file type, the same values OnHandlerShowBootMenu placed in the sequence.
                string path = VirtualDiskHelper.GetVirtualDiskPath(new FileSystemHelper(), sequence.VirtualOSPackagePath, sequence.Version, sequence.ID, VirtualOSFileType.Work);
                Log.DebugFormat("Getting creation time of file \"{0}\".", path);
                // File.GetCreationTime returns local time. For a missing file it returns a fixed
                // placeholder time instead of throwing, so only other failures reach the catch.
                time = File.GetCreationTime(path);
            }
            catch (Exception e)
            {
                // The failure is logged with the sequence name, and time stays null.
                Log.Error(string.Format("Failed to get snapshot time of OSD sequence \"{0}\".", sequence.Name), e);
            }

            return time;
        }

        #endregion
    }
}
