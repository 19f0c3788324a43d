/*
 * Removes package folders whose ID the caller does not keep. Exec lists the top-level folders
 * under the root and deletes, recursively, each one whose six-character prefix before the
 * underscore is not in the keep list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;

namespace Velvenor.NetCim6.ContentServer.Core
{
    /// <summary>
    /// Deletes the package folders ("&lt;ID&gt;_&lt;revision&gt;" or "&lt;ID&gt;_$$$") under the package root whose
    /// ID is not to be kept. A folder that can't be deleted is logged and tried again next round.
    /// </summary>
    public class CleanupProcess : ICleanupProcess
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly string packageRootPath;

        public CleanupProcess(string packageRootPath)
        {
            if (string.IsNullOrEmpty(packageRootPath))
            {
                throw new ArgumentException("packageRootPath is null or empty");
            }

            this.packageRootPath = packageRootPath;
        }

        public void Exec(IEnumerable<string> packageIDsToKeep)
        {
            // The set is case-insensitive, so a kept ID '00ab12' also keeps folder '00AB12_3'. A
            // null list throws ArgumentNullException here.
            var keep = new HashSet<string>(packageIDsToKeep, StringComparer.OrdinalIgnoreCase);
            DirectoryInfo[] directories;
            try
            {
                // In a .NET search pattern '?' can also match no character, so the Where below
                // checks again that the seventh character is the underscore.
                directories = new DirectoryInfo(this.packageRootPath).GetDirectories("??????_*", SearchOption.TopDirectoryOnly);
            }
            catch (Exception e)
            {
                Log.Error("List directories failed", e);
                // A root that can't be listed, such as one that doesn't exist, ends the round
                // without deleting anything.
                return;
            }

            foreach (var directory in directories.Where(x => x.Name.Length > 6 && x.Name[6] == '_' && !keep.Contains(x.Name.Substring(0, 6))))
            {
                try
                {
                    directory.Delete(true);
                    Log.DebugFormat("Delete directory successfully done. DirectoryName: '{0}'", directory.FullName);
                }
                catch (Exception e)
                {
                    // The failure is only logged, so one locked folder doesn't stop the others
                    // from being deleted.
                    Log.Error("Delete directory failed", e);
                }
            }
        }
    }
}
