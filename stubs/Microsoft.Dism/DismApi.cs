// Stands in for Microsoft.Dism (the managed DISM API of Windows): the DismApi members the boot image tool calls.
// Images are read, mounted (extracted to the mount folder) and committed through wimtools' wimlib-imagex. Drivers are
// copied into the image's driver store. Packages (WinPE optional components) can't be applied on this machine: they
// are checked and logged.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Microsoft.Dism
{
    public enum DismLogLevel
    {
        LogErrors,
        LogErrorsWarnings,
        LogErrorsWarningsInfo,
    }

    public enum DismMountImageOptions
    {
        None,
    }

    public delegate void DismProgressCallback(DismProgress progress);

    public class DismProgress
    {
        internal DismProgress(int current, int total, object userData)
        {
            Current = current;
            Total = total;
            UserData = userData;
        }

        public bool Cancel { get; set; }
        public int Current { get; }
        public int Total { get; }
        public object UserData { get; }
    }

    public class DismImageInfo
    {
        public int ImageIndex { get; internal set; }
        public string ImageName { get; internal set; }
        public string EditionId { get; internal set; }
    }

    public class DismImageInfoCollection : ReadOnlyCollection<DismImageInfo>
    {
        internal DismImageInfoCollection(IList<DismImageInfo> list) : base(list)
        {
        }
    }

    public class DismException : Exception
    {
        public DismException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// A session on a mounted image.
    /// </summary>
    public sealed class DismSession : IDisposable
    {
        internal DismSession(string mountPath)
        {
            MountPath = mountPath;
        }

        internal string MountPath { get; private set; }

        public void Dispose()
        {
            MountPath = null;
        }
    }

    public static class DismApi
    {
        private static readonly Dictionary<string, Tuple<string, int>> mounts = new Dictionary<string, Tuple<string, int>>();
        private static string logFilePath;

        /// <summary>
        /// The level appears only in the logged line: every later Log call writes to the file
        /// whatever the level, while DISM filters its log by this setting.
        /// </summary>
        public static void Initialize(DismLogLevel logLevel, string logFilePath)
        {
            DismApi.logFilePath = logFilePath;
            Log("Initialize " + logLevel);
        }

        public static void Shutdown()
        {
            Log("Shutdown");
            logFilePath = null;
        }

        public static DismImageInfoCollection GetImageInfo(string imageFilePath)
        {
            var images = new List<DismImageInfo>();
            foreach (var line in WimLib(null, "info", Native(imageFilePath)).Split('\n'))
            {
                var parts = line.Split(new[] { ':' }, 2);
                var value = parts.Length == 2 ? parts[1].Trim() : null;
                switch (parts[0])
                {
                    case "Index": images.Add(new DismImageInfo { ImageIndex = int.Parse(value) }); break;
                    case "Name": if (images.Count > 0) images.Last().ImageName = value; break;
                    case "Edition ID": if (images.Count > 0) images.Last().EditionId = value; break;
                }
            }
            return new DismImageInfoCollection(images);
        }

        /// <summary>
        /// readOnly and options are not read, so the image is always extracted into the folder as
        /// ordinary writable files, whereas DISM mounts read-only when asked.
        /// </summary>
        public static void MountImage(string imageFilePath, string mountPath, int imageIndex, bool readOnly, DismMountImageOptions options, DismProgressCallback progressCallback, object userData)
        {
            string mount = Native(mountPath);
            if (!Directory.Exists(mount) || Directory.EnumerateFileSystemEntries(mount).Any())
            {
                throw new DismException(string.Format("The mount folder \"{0}\" does not exist or is not empty.", mountPath));
            }
            // Progress is reported once, as 1 of 1, before any work is done, while DismApi calls
            // back as the work goes on; setting Cancel here throws OperationCanceledException
            // before anything is extracted.
            Report(progressCallback, userData);
            WimLib(null, "apply", Native(imageFilePath), imageIndex.ToString(), mount);
            lock (mounts)
            {
                mounts[Path.GetFullPath(mount)] = Tuple.Create(Native(imageFilePath), imageIndex);
            }
        }

        /// <summary>
        /// Only a folder mounted by MountImage in this process is accepted, because Mounted throws
        /// for any other path, whereas DISM can also open a session on an offline Windows folder it
        /// did not mount.
        /// </summary>
        public static DismSession OpenOfflineSession(string imagePath)
        {
            Mounted(imagePath);
            return new DismSession(Native(imagePath));
        }

        /// <summary>
        /// Stages the driver: the files of the .inf's folder go to the image's driver store.
        /// </summary>
        public static void AddDriver(DismSession session, string driverPath, bool forceUnsigned)
        {
            string inf = Native(driverPath);
            if (!File.Exists(inf))
            {
                throw new DismException(string.Format("The driver \"{0}\" was not found.", driverPath));
            }
            // forceUnsigned is never read and no signature is checked, and the files land in a
            // folder named after the .inf file, not in the store layout that DISM itself writes.
            string target = Path.Combine(Open(session), "Windows", "System32", "DriverStore", "FileRepository", Path.GetFileName(inf).ToLowerInvariant());
            Directory.CreateDirectory(target);
            foreach (var file in Directory.GetFiles(Path.GetDirectoryName(inf)))
            {
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
            }
            Log("AddDriver " + driverPath);
        }

        /// <summary>
        /// Checks the package file; applying it needs Windows' servicing stack, which this machine lacks.
        /// </summary>
        public static void AddPackage(DismSession session, string packagePath, bool ignoreCheck, bool preventPending, DismProgressCallback progressCallback, object userData)
        {
            Open(session);
            if (!File.Exists(Native(packagePath)))
            {
                throw new DismException(string.Format("The package \"{0}\" was not found.", packagePath));
            }
            Report(progressCallback, userData);
            Log("AddPackage " + packagePath + " (not applied on this machine)");
        }

        /// <summary>
        /// Commits the mount folder's content back to its image when asked, then empties the mount folder.
        /// </summary>
        public static void UnmountImage(string mountPath, bool commitChanges, DismProgressCallback progressCallback, object userData)
        {
            string mount = Path.GetFullPath(Native(mountPath));
            var image = Mounted(mount);
            Report(progressCallback, userData);
            if (commitChanges)
            {
                WimLib("delete --force --recursive /\nadd '" + mount + "' /\n", "update", image.Item1, image.Item2.ToString());
            }
            foreach (var entry in new DirectoryInfo(mount).GetFileSystemInfos())
            {
                if (entry is DirectoryInfo directory) directory.Delete(true); else entry.Delete();
            }
            lock (mounts)
            {
                mounts.Remove(mount);
            }
            Log("UnmountImage " + mountPath + (commitChanges ? " commit" : " discard"));
        }

        private static string Native(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }

        private static Tuple<string, int> Mounted(string mountPath)
        {
            lock (mounts)
            {
                Tuple<string, int> image;
                if (!mounts.TryGetValue(Path.GetFullPath(Native(mountPath)), out image))
                {
                    throw new DismException(string.Format("No image is mounted at \"{0}\".", mountPath));
                }
                return image;
            }
        }

        private static string Open(DismSession session)
        {
            if (session?.MountPath == null)
            {
                throw new DismException("The session is closed.");
            }
            return session.MountPath;
        }

        private static void Report(DismProgressCallback progressCallback, object userData)
        {
            var progress = new DismProgress(1, 1, userData);
            progressCallback?.Invoke(progress);
            if (progress.Cancel)
            {
                throw new OperationCanceledException();
            }
        }

        private static string WimLib(string input, params string[] arguments)
        {
            var start = new ProcessStartInfo("wimlib-imagex", string.Join(" ", arguments.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (var process = Process.Start(start))
            {
                process.StandardInput.Write(input ?? string.Empty);
                process.StandardInput.Close();
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Log("wimlib-imagex " + start.Arguments + ": exit " + process.ExitCode);
                if (process.ExitCode != 0)
                {
                    throw new DismException(error.Result.Trim());
                }
                return output;
            }
        }

        private static void Log(string line)
        {
            if (logFilePath != null)
            {
                File.AppendAllText(Native(logFilePath), DateTime.Now.ToString("s") + " " + line + Environment.NewLine);
            }
        }
    }
}
