/*
 * Takes package directories found under the package root, renames each one to the form '<id>_$$$',
 * and tells the server the renamed package IDs. PackageDownloadClient runs Exec at the start of
 * every loop round. ListPackageDirectories maps the first six characters of each matching
 * directory name to its full path. RenameDirectories moves each directory aside after deleting
 * siblings with the same prefix. Only IDs whose move succeeded are passed to
 * AddDistributedPackages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using cscommon = Velvenor.NetCim6.ContentServer.Common;
using cscore = Velvenor.NetCim6.ContentServer.Core;
using log4net;

namespace Velvenor.NetCim6.ContentServer.Core
{
    public class RegisterProcess : cscore.IRegisterProcess
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly string packageRootPath;
        private readonly IDistributedPackageManagerAccess distributedPackageManager;

        public RegisterProcess(string packageRootPath, IDistributedPackageManagerAccess distributedPackageManager)
        {
            if (string.IsNullOrEmpty(packageRootPath))
            {
                throw new ArgumentException("packageRootPath is null or empty");
            }

            if (distributedPackageManager == null)
            {
                throw new ArgumentNullException("distributedPackageManager");
            }

            this.packageRootPath = packageRootPath;
            this.distributedPackageManager = distributedPackageManager;
        }

        private Dictionary<string, string> ListPackageDirectories()
        {
            try
            {
                const string searchPattern = "??????";
                DirectoryInfo di = new DirectoryInfo(this.packageRootPath);
                // Names shorter than six characters are dropped, and the first six characters
                // become the key. Two directories that share those six characters make
                // ToDictionary throw, and the catch turns that into null, so Exec registers
                // nothing this round.
                var directoryItems = di.GetDirectories(searchPattern, SearchOption.TopDirectoryOnly).Where(x => x.Name.Length >= searchPattern.Length).ToDictionary(x => x.Name.Substring(0, searchPattern.Length), y => y.FullName);

                Log.DebugFormat("List directories successfully done. Count: '{0}'", directoryItems.Count);
                return directoryItems;
            }
            catch (Exception e)
            {
                Log.Error("List directories failed", e);
                return null;
            }
        }

        private static ICollection<string> RenameDirectories(IEnumerable<KeyValuePair<string, string>> directoryItems)
        {
            List<string> renamedPackageIDs = new List<string>();
            foreach (KeyValuePair<string, string> directoryItem in directoryItems)
            {
                string packageID = directoryItem.Key;
                string sourceDirectoryName = directoryItem.Value;

                string parentPath = Path.GetDirectoryName(sourceDirectoryName);
                try
                {
                    DirectoryInfo parentDirectoryInfo = new DirectoryInfo(parentPath);
                    string searchPattern = string.Format("{0}_*", packageID);
                    var existingDirectories = parentDirectoryInfo.GetDirectories(searchPattern, System.IO.SearchOption.TopDirectoryOnly);
                    // The pattern '{id}_*' also matches an earlier '{id}_$$$'. That directory is
                    // deleted here so the move below does not fail on an existing target. For
                    // example, before 'ABC123' moves, 'ABC123_$$$' and any other 'ABC123_'
                    // directories are removed recursively.
                    if (existingDirectories.Length > 0)
                    {
                        foreach (var existingDirectory in existingDirectories)
                        {
                            var existingDirectoryName = existingDirectory.FullName;
                            Directory.Delete(existingDirectoryName, true);
                            Log.DebugFormat("Delete directory successfully done. DirectoryName: '{0}'", existingDirectoryName);
                        }
                    }

                    string destDirName = string.Format("{0}_$$$", packageID);
                    string destDirectoryName = Path.Combine(parentPath, destDirName);

                    Directory.Move(sourceDirectoryName, destDirectoryName);
                    renamedPackageIDs.Add(packageID);
                    Log.DebugFormat("Rename directory successfully done. SourceDirectoryName: '{0}', DestDirectoryName: '{1}'", sourceDirectoryName, destDirectoryName);
                }
                catch (Exception e)
                {
                    // Only this directory is skipped. It keeps its old name, so it is listed and
                    // tried again on the next run.
                    Log.Error("Rename directory failed", e);
                }
            }

            return renamedPackageIDs;
        }

        public void Exec(string contentServerName)
        {
            var directoryItems = this.ListPackageDirectories();
            if (directoryItems != null && directoryItems.Any())
            {
                var renamedPackageIDs = RenameDirectories(directoryItems);
                if (renamedPackageIDs != null && renamedPackageIDs.Any())
                {
                    // Only IDs whose directory was actually moved are sent.
                    this.distributedPackageManager.AddDistributedPackages(contentServerName, renamedPackageIDs);
                }
            }
        }
    }
}
