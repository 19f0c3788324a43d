/*
 * Persists a deployment job and per-sequence progress on disk below a root directory. The job is
 * serialized to deploymentConfig.dmp, and each sequence gets an empty marker file in the sequences
 * subdirectory, named by its ID with a .pending or .completed extension, so the state lives in
 * file names. SetRootPath must be called before any other method, since a null root makes
 * Path.Combine throw. SetDeploymentJob writes the whole layout, GetDeploymentSequenceStates reads
 * the markers back, and SetDeploymentSequenceCompleted renames one marker from pending to
 * completed. Errors are logged and rethrown with their original stack.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Velvenor.NetCim6.Common.HostRuntimeManagement;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    public class FileSystemStorageManager : IStorageManager
    {
        private const string SequenceDirectoryName = "sequences";

        private const string PendingExtension = ".pending";
        private const string CompletedExtension = ".completed";

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IFileSystemHelper fileSystemHelper;

        /// <summary>
        /// Null until SetRootPath is called; every path below is built from it.
        /// </summary>
        private string rootPath;

        public FileSystemStorageManager(IFileSystemHelper fileSystemHelper)
        {
            if (fileSystemHelper == null)
            {
                throw new ArgumentNullException("fileSystemHelper");
            }

            this.fileSystemHelper = fileSystemHelper;

            this.rootPath = null;
        }

        public DeploymentJob GetCurrentDeploymentJob()
        {
            string path = Path.Combine(rootPath, "deploymentConfig.dmp");
            try
            {
                using (Stream Stream = fileSystemHelper.OpenFile(path))
                {
                    // Returns null when the stored job deserializes to a type other than
                    // DeploymentJob.
                    return AbstractJob.Deserialize(Stream) as DeploymentJob;
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetCurrentDeploymentJob failed", ex);
                throw;
            }
        }

        public void SetDeploymentJob(DeploymentJob deploymentJob, IEnumerable<DeploymentSequenceConfig> sequencesToRebuild)
        {
            if (deploymentJob == null)
            {
                throw new ArgumentNullException("deploymentJob");
            }

            if (sequencesToRebuild == null)
            {
                throw new ArgumentNullException("sequencesToRebuild");
            }

            try
            {
                // Get sequence directory path and ensure directory exists but not contaning any information.
                string folderPath = Path.Combine(rootPath, SequenceDirectoryName);
                // Deleting and recreating the directory leaves no marker files from a previous job
                // behind.
                if (fileSystemHelper.DirectoryExists(folderPath))
                {
                    Directory.Delete(folderPath, true);
                }
                Directory.CreateDirectory(folderPath);

                // Get path to deployment configuration file.
                string path = Path.Combine(rootPath, "deploymentConfig.dmp");
                // Delete existing deployment configuration file
                if (fileSystemHelper.FileExists(path))
                {
                    fileSystemHelper.DeleteFile(path);
                }

                // Create new deployment configuration file and serialize deployment job.
                using (Stream stream = fileSystemHelper.CreateNewFile(path))
                {
                    deploymentJob.Serialize(stream);
                }

                // Helper variable; Get all sequence ids found in the deployment job.
                var sequenceIDs = deploymentJob.Sequences.Select(x => x.ID);

                // Helper variable; Join sequences to rebuild with sequence ids found in deployment job
                // to generate list of pending sequence IDs.
                var pendingSequenceIDs = sequenceIDs.Join(
                    sequencesToRebuild, a => a, b => b.ID, (a, b) => a);

                // Write pending sequences as files in sequence directory.
                foreach (int sequenceID in pendingSequenceIDs)
                {
                    // pendingSequenceIDs holds every job sequence ID that also appears in
                    // sequencesToRebuild, one per matching pair, so an ID listed twice there
                    // recurs here; rebuild IDs absent from the job are ignored. Example: job
                    // sequences 1, 2, 3 with rebuild list {2} give 2.pending here and 1.completed
                    // and 3.completed below.
                    string sequenceFilePath = Path.Combine(folderPath, sequenceID + PendingExtension);
                    // The stream is disposed at once because the marker's existence and name carry
                    // the state; the file stays empty.
                    fileSystemHelper.CreateNewFile(sequenceFilePath).Dispose();
                }

                // Helper variable; Get sequences already completed.
                var completedSequenceIDs = sequenceIDs.Except(pendingSequenceIDs);

                // Write cmopleted sequences as files in sequence directory.
                foreach (int sequenceID in completedSequenceIDs)
                {
                    // Except yields the distinct job IDs that are not pending, so every job
                    // sequence outside the rebuild list gets a .completed marker.
                    string sequenceFilePath = Path.Combine(folderPath, sequenceID + CompletedExtension);
                    fileSystemHelper.CreateNewFile(sequenceFilePath).Dispose();
                }

            }
            catch (Exception ex)
            {
                Log.Error("SetDeploymentJob failed", ex);
                throw;
            }
        }

        public IDictionary<int, bool> GetDeploymentSequenceStates()
        {
            try
            {
                IDictionary<int, bool> states = new Dictionary<int, bool>();

                foreach (string sequenceFile in Directory.GetFiles(Path.Combine(rootPath, SequenceDirectoryName)))
                {
                    string fileName = Path.GetFileName(sequenceFile);

                    // A name such as 2.pending gives ID 2 and completed false; a file whose name
                    // is not an integer makes Convert.ToInt32 throw FormatException, which is
                    // logged and rethrown.
                    int sequenceId = Convert.ToInt32(Path.GetFileNameWithoutExtension(fileName));
                    // The comparison is ordinal and case-sensitive, so any extension other than
                    // exactly .completed counts as not completed.
                    bool completed = Path.GetExtension(fileName).Equals(CompletedExtension);

                    states.Add(sequenceId, completed);
                }

                return states;
            }
            catch (Exception ex)
            {
                Log.Error("GetDeploymentSequenceStates failed", ex);
                throw;
            }
        }

        public void SetDeploymentSequenceCompleted(DeploymentSequenceConfig sequence)
        {
            if (sequence == null)
            {
                throw new ArgumentNullException("sequence");
            }

            try
            {
                string sequenceDirectory = Path.Combine(rootPath, SequenceDirectoryName);
                string pendingFile = Path.Combine(sequenceDirectory, (sequence.ID + PendingExtension));
                // Only a pending marker can be completed, so completing an already completed
                // sequence fails here as unknown.
                if (!fileSystemHelper.FileExists(pendingFile))
                {
                    throw new ArgumentException("Unknown sequence");
                }
                string completedFile = Path.Combine(sequenceDirectory, (sequence.ID + CompletedExtension));

                File.Move( pendingFile, completedFile);
            }
            catch (Exception ex)
            {
                Log.Error("SetDeploymentSequenceCompleted failed", ex);
                throw;
            }
        }

        public void SetRootPath(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            rootPath = path;
        }
    }
}
