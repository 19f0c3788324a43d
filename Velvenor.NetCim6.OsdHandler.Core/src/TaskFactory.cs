using System;
using System.Linq;
using System.Collections.Generic;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HostRuntimeManagement;
using Newtonsoft.Json;
using log4net;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    public partial class TaskFactory : ITaskFactory
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public const string AppleComputerFirstAvailablePartitionNumberVariableKey = "NETCIM_APPLE_START_PARTITION_NUMBER";
        public const string UserLogonVariableKey = "NETCIM_USER_LOGON";
        public const string HostNamePlaceholder = "%NETCIM.HostName%";

        /// <summary>
        /// Builds the single prepare disk task with the first Apple partition number. That number
        /// is read per sequence but must agree across all of them because the whole disk is
        /// prepared once.
        /// </summary>
        private static void CreatePrepareDiskTask(DeploymentJob newDeploymentJob, List<AbstractTask> tasks)
        {
            var applePartitionNumbers = new List<int>();
            newDeploymentJob.Sequences.ForEach(s =>
            {
                var firstApplePartitionNumber = 4;
                // SingleOrDefault throws if the variable key appears more than once in one
                // sequence. A missing key or null Variables yields a null value, so the default of
                // 4 is kept.
                var maybeFirstApplePartitionNumber = s.Variables?.SingleOrDefault(v => v.Key == AppleComputerFirstAvailablePartitionNumberVariableKey).Value;
                // Empty or whitespace values keep the default of 4. A non-numeric value throws
                // here rather than silently becoming 0, which is what TryParse writes on failure.
                if (!string.IsNullOrWhiteSpace(maybeFirstApplePartitionNumber) && !int.TryParse(maybeFirstApplePartitionNumber, out firstApplePartitionNumber))
                {
                    throw new InvalidOperationException(string.Format("Sequence variable {0} has an invalid value. Only numbers are allowed for this variable.", AppleComputerFirstAvailablePartitionNumberVariableKey));
                }
                applePartitionNumbers.Add(firstApplePartitionNumber);
            });

            // First() throws when the job has no sequences, so at least one sequence is a
            // precondition of the prepare disk step. Example: values 4, 4 and 5 across three
            // sequences fail the check below, while 4, 4 and 4 pass and yield 4.
            var firstApplePartitionNumber1 = applePartitionNumbers.First();
            if (!applePartitionNumbers.All(x => x == firstApplePartitionNumber1))
            {
                throw new InvalidOperationException(string.Format("Sequence variable {0} has different values accross the assigned sequences. The variable must have the same value for all the assigned sequences.", AppleComputerFirstAvailablePartitionNumberVariableKey));
            }

            Log.DebugFormat("First available partition number for Apple computers is {0}", firstApplePartitionNumber1);

            AbstractTask task = new PrepareDiskTask(newDeploymentJob, firstApplePartitionNumber1);

            tasks.Add(task);
        }

        private static void CreateDownloadPackageTask(PackageAnalyseResult packageAnalyseResult, bool multicastEnabled, MulticastConfig multicastConfig, List<AbstractTask> tasks)
        {
            // If the are no given package references then the task is not required, so it will not be created
            if (packageAnalyseResult.PackageReferenceStates.Any())
            {
                AbstractTask task = new DownloadPackageTask(multicastEnabled, multicastConfig, packageAnalyseResult);

                tasks.Add(task);
            }
        }

        private static void CreatePrepareBootFilesTask(DeploymentJob newDeploymentJob, List<AbstractTask> tasks)
        {
            var virtualOSVersions = newDeploymentJob.Sequences.Select(x => x.VirtualOS.OSVersion).Distinct();

            var highestOSVersion = GetHighestVirtualOSConfig(virtualOSVersions);

            // this ensures that the highest version will prevail in case there are more versions of the same OS.
            var packageReference = newDeploymentJob.Sequences
                .Where(x => x.VirtualOS.OSVersion == highestOSVersion).Select(x => x.VirtualOS.PackageReference)
                .OrderByDescending(x => x.Version).FirstOrDefault();

            AbstractTask task = new PrepareBootFilesTask(packageReference);

            tasks.Add(task);
        }

        private static void CreateCopyBinariesTask(List<AbstractTask> tasks)
        {
            AbstractTask task = new CopyBinariesTask();

            tasks.Add(task);
        }

        /// <summary>
        /// Emits the per-sequence task stack in a fixed order: prepare, setup, one task per action
        /// in action order, user logon pairs, optional auto logon, complete setup, finalize. Both
        /// add and update paths reuse this order.
        /// </summary>
        private static void CreateSequenceTasks(string hostGroupName, BootImageConfig bootImage, bool nativeBootEnabled, DeploymentSequenceConfig sequenceToAdd,
            List<AbstractTask> tasks)
        {
            //Unmanaged boot configuration preparation
            AbstractTask prepareOsdSequenceTask = new PrepareOsdSequenceTask(sequenceToAdd, nativeBootEnabled, hostGroupName);

            tasks.Add(prepareOsdSequenceTask);

            //OSD OS setup
            AbstractTask setupOsdSequenceTask = new SetupOsdSequenceTask(sequenceToAdd);

            tasks.Add(setupOsdSequenceTask);

            //OSD OS customization through actions
            if (sequenceToAdd.Actions != null)
            {
                foreach (var action in sequenceToAdd.Actions)
                {
                    AbstractTask runDeploymentActionTask = new RunDeploymentActionTask(hostGroupName, sequenceToAdd, action);

                    tasks.Add(runDeploymentActionTask);
                }
            }

            // User logon data preparation (set the first user logon data enabled for auto logon (if defined) as the auto logon user)
            var osUserLogonData = new List<UserLogon>();

            UserLogon autoLogonUser = null;

            if (sequenceToAdd.Variables != null)
            {
                var userLogonVariable = sequenceToAdd.Variables.Where(x => x.Key == UserLogonVariableKey).FirstOrDefault();

                // FirstOrDefault on a key/value pair returns a default pair with a null Key when
                // nothing matches, so the Key check detects a missing variable.
                if (!string.IsNullOrEmpty(userLogonVariable.Key) && !string.IsNullOrEmpty(userLogonVariable.Value))
                {
                    try
                    {
                        // The variable value must be a JSON array of user logon entries. Any parse
                        // failure is logged and rethrown, which aborts building the whole task
                        // list.
                        osUserLogonData = JsonConvert.DeserializeObject<List<UserLogon>>(userLogonVariable.Value);
                    }
                    catch (Exception e)
                    {
                        var message = string.Format("Failed to deserialize user logon data from variable {0}.", UserLogonVariableKey);

                        Log.Error(message, e);

                        throw new Exception(message, e);
                    }

                    osUserLogonData.ForEach(x =>
                    {
                        // DomainName and UserName must be non-null in every entry, because Replace
                        // is called on both. Example: UserName "%NETCIM.HostName%\admin" with host
                        // name PC01 becomes "PC01\admin".
                        x.DomainName = x.DomainName.Replace(HostNamePlaceholder, sequenceToAdd.HostName);
                        x.UserName = x.UserName.Replace(HostNamePlaceholder, sequenceToAdd.HostName);
                    });

                    // Only the first entry flagged for auto logon is used. Later flagged entries
                    // still get logon tasks but are not configured for auto logon.
                    autoLogonUser = osUserLogonData.Where(x => x.EnableForAutoLogon).FirstOrDefault();
                }
            }

            // Each user gets a prepare task followed directly by its finalize task, in list order.
            // All of these come before the auto logon configuration and the complete and finalize
            // sequence tasks.
            foreach (var osUserLogon in osUserLogonData)
            {
                AbstractTask prepareUserLogonTask = new PrepareUserLogonTask(sequenceToAdd, osUserLogon.DomainName, osUserLogon.UserName, osUserLogon.Password,
                    osUserLogon.LogonTimeout, osUserLogon.LogonSuccessWaitTime);

                tasks.Add(prepareUserLogonTask);

                AbstractTask finalizeUserLogonTask = new FinalizeUserLogonTask(sequenceToAdd, osUserLogon.DomainName, osUserLogon.UserName);

                tasks.Add(finalizeUserLogonTask);
            }

            if (autoLogonUser != null)
            {
                AbstractTask configureUserAutoLogonTask = new ConfigureUserAutoLogonTask(sequenceToAdd, autoLogonUser.DomainName, autoLogonUser.UserName, autoLogonUser.Password);

                tasks.Add(configureUserAutoLogonTask);
            }

            AbstractTask completeSetupOsdSequenceTask = new CompleteSetupOsdSequenceTask(sequenceToAdd, bootImage, nativeBootEnabled);

            tasks.Add(completeSetupOsdSequenceTask);

            AbstractTask finalizeOsdSequenceTask = new FinalizeOsdSequenceTask(sequenceToAdd, nativeBootEnabled, hostGroupName);

            tasks.Add(finalizeOsdSequenceTask);
        }

        private static void CreateAddSequenceTasks(DeploymentJob newDeploymentJob, IEnumerable<int> sequenceIDsToAdd, List<AbstractTask> tasks)
        {
            // Add specific tasks to the task list
            if (sequenceIDsToAdd.Any())
            {
                // The join follows the order of the given IDs. IDs with no matching sequence are
                // dropped, and a duplicated ID produces duplicated tasks.
                var sequencesToAdd = sequenceIDsToAdd.Join(newDeploymentJob.Sequences, sequenceID => sequenceID, sequence => sequence.ID, (sequenceID, sequence) => sequence);

                foreach (var sequenceToAdd in sequencesToAdd)
                {
                    // Check if a data partition must be created for the new sequence
                    if (sequenceToAdd.DataPartition != null)
                    {
                        // Add create data partition task to the task list
                        AbstractTask createDataPartitionTask = new CreateDataPartitionTask(sequenceToAdd);

                        tasks.Add(createDataPartitionTask);
                    }

                    CreateSequenceTasks(newDeploymentJob.HostGroupName, newDeploymentJob.BootImage, newDeploymentJob.NativeBootEnabled, sequenceToAdd, tasks);
                }
            }
        }

        private static void CreateDeleteSequenceTasks(DeploymentJob currentDeploymentJob, IEnumerable<int> sequenceIDsToDel, List<AbstractTask> tasks)
        {
            // Add specific tasks to the task list
            if (sequenceIDsToDel.Any())
            {
                var sequencesToDel = sequenceIDsToDel.Join(currentDeploymentJob.Sequences, sequenceID => sequenceID, sequence => sequence.ID, (sequenceID, sequence) => sequence);

                foreach (var sequenceToDel in sequencesToDel)
                {
                    // Check if the data partition must be cleaned up
                    if (sequenceToDel.DataPartition != null)
                    {
                        // Add cleanup data partition task to the task list
                        AbstractTask cleanupDataPartitionTask = new CleanupDataPartitionTask(sequenceToDel);

                        tasks.Add(cleanupDataPartitionTask);
                    }

                    // Add cleanup OSD sequence task to the task list
                    AbstractTask cleanupOsdSequenceTask = new CleanupOsdSequenceTask(sequenceToDel);

                    tasks.Add(cleanupOsdSequenceTask);
                }
            }
        }

        /// <summary>
        /// Returns true only when host name, unattend XML, variables, OS version, driver collection
        /// and actions all match. A null host name or unattend XML matches only another null one.
        /// </summary>
        private static bool CompareSequence(DeploymentSequenceConfig completedSequence, DeploymentSequenceConfig newSequence)
        {
            // Single throws unless exactly one version item matches the referenced package
            // version, for both the completed and the new sequence.
            var completedSequenceVirtualOS = completedSequence.VirtualOS.VirtualOSVersionItems.Single(x => x.Version == completedSequence.VirtualOS.PackageReference.Version);
            var newSequenceVirtualOS = newSequence.VirtualOS.VirtualOSVersionItems.Single(x => x.Version == newSequence.VirtualOS.PackageReference.Version);

            if (string.Equals(completedSequence.HostName, newSequence.HostName) && string.Equals(completedSequence.UnattendXml, newSequence.UnattendXml))
            {
                // Variables are compared after sorting by key, so their order does not matter.
                // Pair equality covers both key and value. A null list only matches another null
                // list, not an empty one.
                if (((completedSequence.Variables != null && newSequence.Variables != null &&
                      completedSequence.Variables.OrderBy(x => x.Key).SequenceEqual(newSequence.Variables.OrderBy(x => x.Key))) ||
                     (completedSequence.Variables == null && newSequence.Variables == null)))
                {
                    if (completedSequenceVirtualOS.Version == newSequenceVirtualOS.Version)
                    {
                        if (((completedSequence.DriverCollection != null && newSequence.DriverCollection != null && completedSequence.DriverCollection.Equals(newSequence.DriverCollection)) ||
                             (completedSequence.DriverCollection == null && newSequence.DriverCollection == null)))
                        {
                            // Actions are compared in order, so reordered actions count as a
                            // change.
                            return (completedSequence.Actions != null && newSequence.Actions != null &&
                                    completedSequence.Actions.SequenceEqual(newSequence.Actions, new DeploymentActionConfigComparer())) ||
                                   (completedSequence.Actions == null && newSequence.Actions == null);
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Per sequence, the order is: cleanup of a removed data partition, cleanup of the
        /// sequence, creation of a new or resized partition, then either the full stack or a lone
        /// finalize task. Cleanup therefore always precedes recreation.
        /// </summary>
        private static void CreateUpdateSequenceTasks(DeploymentJob currentDeploymentJob, DeploymentJob newDeploymentJob, IEnumerable<KeyValuePair<int, bool>> sequenceIDsToUpd,
            List<AbstractTask> tasks)
        {
            // Add specific tasks to the task list
            if (sequenceIDsToUpd.Any())
            {
                var sequencesToUpd = sequenceIDsToUpd
                    .Join(currentDeploymentJob.Sequences, a => a.Key, b => b.ID, (a, b) => new KeyValuePair<DeploymentSequenceConfig, bool>(b, a.Value))
                    .Join(newDeploymentJob.Sequences, currentSequenceState => currentSequenceState.Key.ID, newSequence => newSequence.ID,
                        (currentSequenceState, newSequence) => new {CurrentSequenceCompleted = currentSequenceState.Value, CurrentSequence = currentSequenceState.Key, NewSequence = newSequence });

                foreach (var sequenceToUpd in sequencesToUpd)
                {
                    var addFinalizeTask = false;

                    // Check if a data partition must be removed from the sequence
                    if (sequenceToUpd.CurrentSequence.DataPartition != null && sequenceToUpd.NewSequence.DataPartition == null)
                    {
                        // Add cleanup data partition task to the task list
                        AbstractTask cleanupDataPartitionTask = new CleanupDataPartitionTask(sequenceToUpd.CurrentSequence);

                        tasks.Add(cleanupDataPartitionTask);

                        addFinalizeTask = true;
                    }

                    // Check if the sequence changed
                    var addFullSequenceStackTasks = sequenceToUpd.CurrentSequenceCompleted == false
                        || CompareSequence(sequenceToUpd.CurrentSequence, sequenceToUpd.NewSequence) == false;

                    if (addFullSequenceStackTasks)
                    {
                        // Add cleanup OSD sequence task to the task list
                        AbstractTask cleanupOsdSequenceTask = new CleanupOsdSequenceTask(sequenceToUpd.CurrentSequence);

                        tasks.Add(cleanupOsdSequenceTask);
                    }

                    // Check if a data partition must be created or recreated for the new sequence
                    if ((sequenceToUpd.CurrentSequence.DataPartition == null && sequenceToUpd.NewSequence.DataPartition != null) ||
                            (sequenceToUpd.CurrentSequence.DataPartition != null && sequenceToUpd.NewSequence.DataPartition != null &&
                             sequenceToUpd.CurrentSequence.DataPartition.Size != sequenceToUpd.NewSequence.DataPartition.Size))
                    {
                        // Add create data partition task to the task list
                        AbstractTask createDataPartitionTask = new CreateDataPartitionTask(sequenceToUpd.NewSequence);

                        tasks.Add(createDataPartitionTask);

                        addFinalizeTask = true;
                    }

                    if (addFullSequenceStackTasks)
                    {
                        CreateSequenceTasks(newDeploymentJob.HostGroupName, newDeploymentJob.BootImage, newDeploymentJob.NativeBootEnabled, sequenceToUpd.NewSequence, tasks);
                    }
                    else if (addFinalizeTask)
                    {
                        // Add whole or partial OSD sequence with finalize task to the task list
                        AbstractTask finalizeOsdSequenceTask = new FinalizeOsdSequenceTask(sequenceToUpd.NewSequence, newDeploymentJob.NativeBootEnabled, newDeploymentJob.HostGroupName);

                        tasks.Add(finalizeOsdSequenceTask);
                    }
                }
            }
        }

        private static void CreateFinalBootManagerConfigTask(DeploymentJob newDeploymentJob, List<AbstractTask> tasks)
        {
            // Add create final boot manager config task to the task list
            AbstractTask finalBootManagerConfigTask = new CreateFinalBootManagerConfigTask(newDeploymentJob);

            tasks.Add(finalBootManagerConfigTask);
        }

        private void CreateNetCimTemporaryBootSequenceTask(List<AbstractTask> tasks)
        {
            // Add setting the temporary boot mode to netCIM task to the task list
            AbstractTask setTemporaryBootSequenceTask = new SetTemporaryBootSequenceTask("netCIM");

            tasks.Add(setTemporaryBootSequenceTask);
        }

        /// <summary>
        /// Order matters: the disk is prepared before packages are downloaded and boot files are
        /// prepared, and the final boot manager config comes last, after all sequences are set up.
        /// </summary>
        public List<AbstractTask> CreateFullDeploymentTasks(DeploymentJob newDeploymentJob, PackageAnalyseResult packageAnalyseResult)
        {
            if (newDeploymentJob == null)
            {
                throw new ArgumentNullException("newDeploymentJob");
            }

            // List of tasks to be executed eventually
            var tasks = new List<AbstractTask>();

            // Create prepare disk task first and add it to the task list
            CreatePrepareDiskTask(newDeploymentJob, tasks);

            // Create download package task and add it to the task list
            CreateDownloadPackageTask(packageAnalyseResult, newDeploymentJob.MulticastEnabled, newDeploymentJob.MulticastConfig, tasks);

            // Create prepare boot files task and add it to the task list
            CreatePrepareBootFilesTask(newDeploymentJob, tasks);

            // Create copy binaries task and add it to the task list
            CreateCopyBinariesTask(tasks);

            // Create add sequence tasks and add the generated tasks to the task list
            var sequenceIDsToAdd = newDeploymentJob.Sequences.Select(x => x.ID);

            CreateAddSequenceTasks(newDeploymentJob, sequenceIDsToAdd, tasks);

            // Create final boot manager task and add it to the task list
            CreateFinalBootManagerConfigTask(newDeploymentJob, tasks);

            return tasks;
        }

        /// <summary>
        /// Unlike a full deployment, no prepare disk task is created, so the existing disk layout
        /// is kept. Sequences are processed in the order add, delete, update.
        /// </summary>
        public List<AbstractTask> CreateUpdateDeploymentTasks(DeploymentJob currentDeploymentJob, DeploymentJob newDeploymentJob, IDictionary<int, bool> sequenceStates, PackageAnalyseResult packageAnalyseResult)
        {
            // List of tasks to be executed eventually
            var tasks = new List<AbstractTask>();

            // Create download package task and add it to the task list
            CreateDownloadPackageTask(packageAnalyseResult, newDeploymentJob.MulticastEnabled, newDeploymentJob.MulticastConfig, tasks);

            // Create prepare boot files task and add it to the task list
            CreatePrepareBootFilesTask(newDeploymentJob, tasks);

            // Create copy binaries task and add it to the task list
            CreateCopyBinariesTask(tasks);

            var newSequenceIDs = newDeploymentJob.Sequences.Select(x => x.ID);

            // Create add sequence tasks and add the generated tasks to the task list
            var sequenceIDsToAdd = newSequenceIDs.Except(sequenceStates.Keys);

            CreateAddSequenceTasks(newDeploymentJob, sequenceIDsToAdd, tasks);

            // Create delete sequence tasks and add the generated tasks to the task list
            var sequenceIDsToDel = sequenceStates.Keys.Except(newSequenceIDs);

            CreateDeleteSequenceTasks(currentDeploymentJob, sequenceIDsToDel, tasks);

            // Create update sequence tasks and add the generated tasks to the task list
            // Only the sequence states of sequences defined in the new deployment job are taken into account.
            var sequenceIDsToUpd = sequenceStates.Join(newSequenceIDs, sequenceState => sequenceState.Key, sequenceID => sequenceID, (sequenceState, sequenceID) => sequenceState);
            var sequenceStatesToUpdFinal = new List<KeyValuePair<int, bool>>();

            var deploymentJobHelper = new DeploymentJobHelper();

            IEnumerable<PackageReference> newlyAssignedPkgRefs = packageAnalyseResult.PackageReferenceStates.Select(x => x.PackageReference);

            foreach (var sequenceIDToUpd in sequenceIDsToUpd)
            {
                // A false state means the sequence did not complete. It is passed through
                // unchanged, which forces a full rebuild.
                if (!sequenceIDToUpd.Value)
                {
                    sequenceStatesToUpdFinal.Add(sequenceIDToUpd);
                }
                else
                {
                    // The ID is known to exist in the new job because of the join above, so a
                    // non-null result is expected here.
                    var sequenceToUpd = newDeploymentJob.Sequences.SingleOrDefault(x => x.ID == sequenceIDToUpd.Key);

                    var newSequenceAssignedPkgRefs = deploymentJobHelper.ReadPackageReferences(newDeploymentJob, sequenceToUpd.ID);
                    var currentSequenceAssignedPkgRefs = deploymentJobHelper.ReadPackageReferences(currentDeploymentJob, sequenceToUpd.ID);

                    // If a package assigned to the new or the current sequence is among the newly assigned packages, the package needs to be downloaded
                    var keepCurrentSequence = newSequenceAssignedPkgRefs.Join(newlyAssignedPkgRefs, a => a.PackageID, b => b.PackageID, (a, b) => a).Any()
                                           || currentSequenceAssignedPkgRefs.Join(newlyAssignedPkgRefs, a => a.PackageID, b => b.PackageID, (a, b) => a).Any();

                    sequenceStatesToUpdFinal.Add(new KeyValuePair<int, bool>(sequenceIDToUpd.Key, !keepCurrentSequence));
                }
            }

            CreateUpdateSequenceTasks(currentDeploymentJob, newDeploymentJob, sequenceStatesToUpdFinal, tasks);

            // Create final boot manager task and add it to the task to task list
            CreateFinalBootManagerConfigTask(newDeploymentJob, tasks);

            return tasks;
        }

        /// <summary>
        /// Produces one recover task per sequence and no disk, download or boot file steps.
        /// </summary>
        public List<AbstractTask> CreateRapidRecoveryTasks(DeploymentJob currentDeploymentJob, params int[] sequenceIDsToRecover)
        {
            if (currentDeploymentJob == null)
            {
                throw new ArgumentNullException("currentDeploymentJob");
            }

            // List of sequence configs to be recovered
            List<DeploymentSequenceConfig> sequencesToRecover;

            //  Check if specific sequences will be recovered
            if (sequenceIDsToRecover != null && sequenceIDsToRecover.Any())
            {
                // Check if a sequence ID was given, which is not in the configured sequence list
                var unmatchedSequenceIDs = sequenceIDsToRecover.Except(currentDeploymentJob.Sequences.Select(x => x.ID));

                // Any unknown ID aborts the whole request before any task is created.
                if (unmatchedSequenceIDs.Any())
                {
                    throw new Exception(string.Format("Unknown Sequence ids '{0}'", string.Join(",", unmatchedSequenceIDs.ToArray())));
                }

                // Add specific sequences to be recovered
                sequencesToRecover = sequenceIDsToRecover
                    .Join(currentDeploymentJob.Sequences, a => a, b => b.ID, (a, b) => b).ToList();
            }
            else
            {
                // Add all sequences to be recovered
                sequencesToRecover = currentDeploymentJob.Sequences;
            }

            // List of tasks to be executed eventually
            var tasks = new List<AbstractTask>();

            // The job's sequence list may be null, in which case an empty task list is returned.
            if (sequencesToRecover != null)
            {
                foreach (var sequenceToRecover in sequencesToRecover)
                {
                    // Add recover sequence task to the task list
                    AbstractTask recoverSequenceTask = new RecoverSequenceTask(sequenceToRecover);

                    tasks.Add(recoverSequenceTask);
                }
            }

            return tasks;
        }

        /// <summary>
        /// After writing the final boot manager config, the temporary boot sequence is pointed at
        /// netCIM, so this step must stay last.
        /// </summary>
        public List<AbstractTask> CreateUpdateBootImageTasks(DeploymentJob newDeploymentJob, PackageAnalyseResult packageAnalyseResult)
        {
            // List of tasks to be executed eventually
            var tasks = new List<AbstractTask>();

            // Create download package task and add it to the task list
            CreateDownloadPackageTask(packageAnalyseResult, false, null, tasks);

            //Create create final boot manager task and add it to the task to task list
            CreateFinalBootManagerConfigTask(newDeploymentJob, tasks);

            //Create set boot sequence to netCIM task and add it to the task list
            CreateNetCimTemporaryBootSequenceTask(tasks);

            return tasks;
        }

        /// <summary>
        /// Equality is based on the PowerShell code, the reboot flag and the package reference. The
        /// hash combines the same three fields so that it stays consistent with Equals, with null
        /// fields hashed as 0.
        /// </summary>
        private class DeploymentActionConfigComparer : IEqualityComparer<DeploymentActionConfig>
        {
            public bool Equals(DeploymentActionConfig x, DeploymentActionConfig y)
            {
                return string.Compare(x.PowerShellCodeBlock, y.PowerShellCodeBlock) == 0 && x.RebootAfterExecution == y.RebootAfterExecution &&
                       object.Equals(x.PackageReference, y.PackageReference);
            }

            public int GetHashCode(DeploymentActionConfig obj)
            {
                return (obj.PowerShellCodeBlock != null ? obj.PowerShellCodeBlock.GetHashCode() : 0) ^ obj.RebootAfterExecution.GetHashCode() ^
                       (obj.PackageReference != null ? obj.PackageReference.GetHashCode() : 0);
            }
        }
    }
}
