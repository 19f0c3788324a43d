/*
 * Works out which packages and which of their files must be fetched, by comparing the resource
 * list the package manager reports for each requested package with what the resource reader finds
 * on local disk. Every package and resource is labelled New, Modified or Unknown in a
 * PackageAnalyseResult. Each remote list passes through ReadRemotePackageResourceSummary, which
 * for virtual OS packages narrows it to the numbered disk images of the requested target versions;
 * local lists come from ReadLocalPackageResourceSummary. The private readers log and rethrow,
 * while the public methods check only their arguments up front and otherwise log any failure and
 * return null instead of a partial result.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using log4net;
using Velvenor.NetCim6.Common.HostRuntimeManagement;
using Velvenor.NetCim6.Common.PackageManagement;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    public class PackageAnalyser : IPackageAnalyser
    {
        /// <summary>
        /// Shared static logger for this class; used by every catch block, so one failure inside a
        /// private reader is logged there and then again by the public method that called it.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Lists the resources of a package folder on local disk; read only through
        /// ReadLocalPackageResourceSummary.
        /// </summary>
        private readonly IResourceReader resourceReader;
        /// <summary>
        /// Checks that a single package folder exists and lists the package folders under a parent
        /// directory.
        /// </summary>
        private readonly IFileSystemHelper fileSystemHelper;
        /// <summary>
        /// Supplies the remote resource summary for a package ID and revision.
        /// </summary>
        private readonly IPackageManager packageManager;

        #region ctor
        /// <summary>
        /// Initializes a new instance of the PackageAnalyser class
        /// </summary>
        /// <param name="fileSystemHelper">IFileSystemHelper object.</param>
        /// <param name="resourceReader">The IResourceReader object.</param>
        /// <param name="packageManager">The IPackageManager object.</param>
        public PackageAnalyser(IFileSystemHelper fileSystemHelper, IResourceReader resourceReader, IPackageManager packageManager)
        {
            // A null collaborator is rejected here, so the analysis methods use the fields without
            // checks; the order of the checks decides which parameter name is reported when
            // several are null.
            if (fileSystemHelper == null)
            {
                throw new ArgumentNullException("fileSystemHelper");
            }

            if (resourceReader == null)
            {
                throw new ArgumentNullException("resourceReader");
            }

            if (packageManager == null)
            {
                throw new ArgumentNullException("packageManager");
            }

            this.fileSystemHelper = fileSystemHelper;
            this.resourceReader = resourceReader;
            this.packageManager = packageManager;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Reads local package resource infos.
        /// </summary>
        /// <param name="packagePath">The package path.</param>
        /// <returns>A collections of ResourceInfo</returns>
        private System.Collections.Generic.ICollection<ResourceInfo> ReadLocalPackageResourceSummary(string packagePath)
        {
            try
            {
                // The collection is handed back as returned; the callers enumerate it several
                // times, once for the join and again for the path lists.
                return resourceReader.GetResources(packagePath);
            }
            catch (Exception e)
            {
                Log.Error("Read local package resource summary failed", e);
                // throw; keeps the original stack trace; the calling public method catches it,
                // logs it again and turns it into a null result.
                throw;
            }
        }

        /// <summary>
        /// Reads remote package resource infos.
        /// </summary>
        /// <param name="packageReferenceItem">The PackageReferenceItem object.</param>
        /// <returns>A collections of ResourceInfo</returns>
        private System.Collections.Generic.ICollection<ResourceInfo> ReadRemotePackageResourceSummary(PackageReferenceItem packageReferenceItem)
        {
            try
            {
                // The summary is requested for the exact revision the item names, so the item's
                // Revision decides which file list is compared against disk.
                var resourceSummary = packageManager.GetPackageResourceSummary(packageReferenceItem.PackageID, packageReferenceItem.Revision);

                //如果OS涉及多个磁盘，只处理会被OSD安装使用到的磁盘文件
                if (packageReferenceItem.IsVirtualOS)
                {
                    // Only files added to this list reach the caller; every other entry of the
                    // summary is dropped for virtual OS packages.
                    var resourceInfos = new System.Collections.Generic.List<ResourceInfo>();

                    //依次检查每个版本
                    for (var i = 1; i <= packageReferenceItem.TargetVersions.Max(); i++)
                    {
                        //检查.vhd文件
                        var regexBasicFile = new Regex(string.Format("^{0:D3}.vhd[x]?$", i), RegexOptions.IgnoreCase);
                        // The base image of every disk number from 1 up to the highest target
                        // version is taken, whether or not that number is itself a target.
                        // Example: TargetVersions {2, 4} collects 001.vhd to 004.vhd when present,
                        // but generic images only as 002g.vhd and 004g.vhd. SingleOrDefault throws
                        // if two entries match one number, such as 002.vhd and 002.vhdx, and that
                        // exception is logged and rethrown.
                        var targetItem = resourceSummary.ResourceInfos.SingleOrDefault(x => regexBasicFile.IsMatch(x.Name));

                        // A missing base image is skipped rather than treated as an error.
                        if (targetItem != null)
                        {
                            resourceInfos.Add(targetItem);
                        }

                        //检查^G.vhd文件
                        if (packageReferenceItem.TargetVersions.Contains(i))
                        {
                            // Generic images are looked for only for numbers listed in
                            // TargetVersions; the match ignores case, so 002G.VHDX counts too.
                            var regexGenericFile = new Regex(string.Format("^{0:D3}g.vhd[x]?$", i), RegexOptions.IgnoreCase);
                            targetItem = resourceSummary.ResourceInfos.SingleOrDefault(x => regexGenericFile.IsMatch(x.Name));

                            if (targetItem != null)
                            {
                                resourceInfos.Add(targetItem);
                            }
                        }
                    }

                    return resourceInfos;
                }

                // Packages that are not virtual OS get the summary's list unfiltered.
                return resourceSummary.ResourceInfos;
            }
            catch (Exception e)
            {
                Log.Error("Read remote package resource summary failed", e);
                throw;
            }
        }
        #endregion

        /// <summary>
        /// Analyses packages.
        /// </summary>
        /// <param name="packageReferenceItems">The PackageReferenceItems object.</param>
        /// <returns>The PackageAnalyseResult object.</returns>
        public PackageAnalyseResult AnalysePackages(System.Collections.Generic.IEnumerable<PackageReferenceItem> packageReferenceItems)
        {
            // Only the sequence is checked; a null item inside it fails later in the try block and
            // makes the method return null.
            if (packageReferenceItems == null)
            {
                throw new ArgumentNullException("packageReferenceItems");
            }

            try
            {
                // No local state is consulted: every item is treated as absent from disk, so each
                // package and each of its remote resources is marked New.
                var items = packageReferenceItems;
                var packageReferenceStates = new System.Collections.Generic.List<PackageReferenceState>();
                var packageResources = new System.Collections.Generic.List<PackageResourceState>();

                foreach (var item in items)
                {
                    //Read remote package file info
                    var remotePackageResourceInfos = this.ReadRemotePackageResourceSummary(item);

                    var pacakgeReference = new PackageReference { PackageID = item.PackageID, Revision = item.Revision };

                    packageResources.AddRange(remotePackageResourceInfos
                                              .Select(x => new PackageResourceState(pacakgeReference, x, ResourceState.New)));

                    // Entries follow input order; a PackageID repeated in the input produces
                    // repeated package and resource entries.
                    packageReferenceStates.Add(new PackageReferenceState(pacakgeReference, ResourceState.New));
                }

                return new PackageAnalyseResult() { PackageReferenceStates = packageReferenceStates, PackageResourceStates = packageResources };
            }
            catch (Exception e)
            {
                Log.Error("Analyse packages failed", e);

                // A failure on any single item discards everything gathered so far, so callers
                // must check for null rather than catch exceptions.
                return null;
            }
        }

        /// <summary>
        /// Analyses package.
        /// </summary>
        /// <param name="packagePath">The package path.</param>
        /// <param name="packageReferenceItem">The PackageReferenceItem object.</param>
        /// <returns>The PackageAnalyseResult object.</returns>
        public PackageAnalyseResult AnalysePackage(string packagePath, PackageReferenceItem packageReferenceItem)
        {
            try
            {
                var packageReferenceStates = new System.Collections.Generic.List<PackageReferenceState>();
                var packageResources = new System.Collections.Generic.List<PackageResourceState>();

                // An existing folder leads to a comparison; without one, the else branch marks the
                // package and all its resources New.
                if (this.fileSystemHelper.DirectoryExists(packagePath))
                {
                    //Read remote package file info
                    var remotePackageResourceInfos = this.ReadRemotePackageResourceSummary(packageReferenceItem);
                    var localPackageResourceInfos = this.ReadLocalPackageResourceSummary(packagePath);
                    // Paths are matched case-insensitively by lowering both sides. Only file
                    // entries whose size or modified time differ count as Modified; matching
                    // directories are never Modified. Times are compared to the microsecond: Mono
                    // sets file times to the microsecond only.
                    var joinedResourceInfos =
                        (from remoteResourceInfo in remotePackageResourceInfos
                         join localResourceInfo in localPackageResourceInfos on remoteResourceInfo.Path.ToLower() equals localResourceInfo.Path.ToLower()
                         where remoteResourceInfo.Type == ResourceType.File &&
                             ((remoteResourceInfo.Size != localResourceInfo.Size) || remoteResourceInfo.ModifiedTime?.Ticks / 10 != localResourceInfo.ModifiedTime?.Ticks / 10)
                         select remoteResourceInfo).ToList();

                    // Lowered path lists drive the two set differences below. Except yields
                    // distinct paths, and the join then maps each back to every entry whose
                    // lowered path equals it, so entries differing only in case all come back.
                    var remotePaths = remotePackageResourceInfos.Select(x => x.Path.ToLower()).ToList();
                    var localPaths = localPackageResourceInfos.Select(x => x.Path.ToLower()).ToList();

                    // Unknown means present locally but absent from the remote list. Example:
                    // local {a.txt, B.txt} and remote {b.txt, c.txt} give Unknown a.txt and New
                    // c.txt, while B.txt and b.txt go to the Modified test above.
                    var unknownResourceInfos =
                        (from path in localPaths.Except(remotePaths)
                         join localResourceInfo in localPackageResourceInfos on path equals localResourceInfo.Path.ToLower()
                         select localResourceInfo).ToList();

                    // New means listed remotely but not found locally, compared on lowered paths.
                    var newResourceInfos =
                        (from path in remotePaths.Except(localPaths)
                         join remoteResourceInfo in remotePackageResourceInfos on path equals remoteResourceInfo.Path.ToLower()
                         select remoteResourceInfo).ToList();

                    var packageResourceStates = new System.Collections.Generic.List<PackageResourceState>();

                    var pacakgeReference = new PackageReference { PackageID = packageReferenceItem.PackageID, Revision = packageReferenceItem.Revision };

                    if (unknownResourceInfos.Any() || joinedResourceInfos.Any() || newResourceInfos.Any())
                    {
                        // Within one package, states are appended as Unknown, then Modified, then
                        // New.
                        packageResourceStates.AddRange(unknownResourceInfos.Select(x => new PackageResourceState(pacakgeReference, x, ResourceState.Unknown)));
                        packageResourceStates.AddRange(joinedResourceInfos.Select(x => new PackageResourceState(pacakgeReference, x, ResourceState.Modified)));
                        packageResourceStates.AddRange(newResourceInfos.Select(x => new PackageResourceState(pacakgeReference, x, ResourceState.New)));
                    }

                    // For a virtual OS package, Unknown local files tied to a disk are dropped
                    // unless that disk's generic image is among the Modified entries. Example: for
                    // target version 3, if 003g.vhd is unchanged or absent, Unknown files such as
                    // s1_003c.vhd or s12_003w.vhdx are removed; only when 003g.vhd differs in size
                    // or time are they kept.
                    if (packageReferenceItem.IsVirtualOS)
                    {
                        foreach (var i in packageReferenceItem.TargetVersions)
                        {
                            //查找是否存在^G.vhd文件, 如果不存在,则需要舍弃掉这个磁盘涉及到的全部文件
                            var regexGenericFile = new Regex(string.Format("^{0:D3}g.vhd[x]?$", i), RegexOptions.IgnoreCase);
                            // The generic image is looked up by Name among Modified entries only,
                            // whereas dependent files are matched on the file name taken from
                            // their Path.
                            var targetItem = joinedResourceInfos.SingleOrDefault(x => regexGenericFile.IsMatch(x.Name));

                            if (targetItem == null)
                            {
                                //查找所有依赖于^G.vhd的文件
                                var regexDependentFiles = new Regex(string.Format(@"^s\d+_{0:D3}[cw].vhd[x]?$", i), RegexOptions.IgnoreCase);

                                foreach (var item in packageResourceStates.Where(x => x.ResourceInfo.Type == ResourceType.File &&
                                                                                      x.State == ResourceState.Unknown &&
                                                                                      regexDependentFiles.IsMatch(Path.GetFileName(x.ResourceInfo.Path))).ToList())
                                {
                                    // The matches were copied with ToList before this loop, so
                                    // removing items does not alter the sequence being enumerated.
                                    packageResourceStates.Remove(item);
                                }
                            }
                        }
                    }

                    // A Modified package entry is added only when some resource state survived the
                    // filtering; an unchanged package contributes no entries at all.
                    if (packageResourceStates.Any())
                    {
                        packageResources.AddRange(packageResourceStates);

                        packageReferenceStates.Add(new PackageReferenceState(pacakgeReference, ResourceState.Modified));
                    }
                }
                else
                {
                    //Read remote package file info
                    var remotePackageResourceInfos = this.ReadRemotePackageResourceSummary(packageReferenceItem);

                    // Same outcome as the list-only AnalysePackages: the package and every remote
                    // resource are New.
                    var pacakgeReference = new PackageReference { PackageID = packageReferenceItem.PackageID, Revision = packageReferenceItem.Revision };

                    packageResources.AddRange(remotePackageResourceInfos
                                              .Select(x => new PackageResourceState(pacakgeReference, x, ResourceState.New)));

                    packageReferenceStates.Add(new PackageReferenceState(pacakgeReference, ResourceState.New));
                }

                return new PackageAnalyseResult() { PackageReferenceStates = packageReferenceStates, PackageResourceStates = packageResources };
            }
            catch (Exception e)
            {
                Log.Error("Analyse packages failed", e);

                return null;
            }
        }

        /// <summary>
        /// Analyses packages.
        /// </summary>
        /// <param name="packageDirectoryPath">The package directory path.</param>
        /// <param name="packageReferenceItems">The PackageReferenceItems object.</param>
        /// <returns>The PackageAnalyseResult object.</returns>
        public PackageAnalyseResult AnalysePackages(string packageDirectoryPath, System.Collections.Generic.IEnumerable<PackageReferenceItem> packageReferenceItems)
        {
            // A null or empty directory is rejected before anything is read; the package list is
            // checked next.
            if (string.IsNullOrEmpty(packageDirectoryPath))
            {
                throw new ArgumentException("packageDirectoryPath is null or empty");
            }

            if (packageReferenceItems == null)
            {
                throw new ArgumentNullException("packageReferenceItems");
            }

            try
            {
                // Subdirectory names under the parent are taken as package IDs; this sequence is
                // enumerated again by each join and Except below.
                var localPackageIDs = this.fileSystemHelper.GetDirectories(packageDirectoryPath).Select(x => x.Name);
                // Items whose PackageID names an existing subdirectory, ignoring case, get the
                // full comparison; a PackageID repeated in the input yields one item per
                // occurrence.
                var existedItems = packageReferenceItems
                                   .Join(localPackageIDs, p => p.PackageID, path => path, (p, path) => p, StringComparer.InvariantCultureIgnoreCase)
                                   .ToList();

                var pacakgeIds = packageReferenceItems.Select(x => x.PackageID).ToList();
                // Items whose ID has no subdirectory; Except removes duplicate IDs, then the join
                // brings back every item carrying each remaining ID.
                var newItems = pacakgeIds.Except(localPackageIDs, StringComparer.InvariantCultureIgnoreCase)
                               .Join(packageReferenceItems, pid => pid, p => p.PackageID, (pid, p) => p, StringComparer.InvariantCultureIgnoreCase)
                               .ToList();

                var packageReferenceStates = new System.Collections.Generic.List<PackageReferenceState>();

                // Subdirectories that no item names become Unknown packages with Revision 0.
                // Example: folders {A, B} and items {a, C} give Unknown B, New C, and a compared
                // against folder A.
                var unknownPackageReferenceState =
                    (from path in localPackageIDs.Except(pacakgeIds, StringComparer.InvariantCultureIgnoreCase)
                     let packageReference = new PackageReference { PackageID = path, Revision = 0 }
                     select new PackageReferenceState(packageReference, ResourceState.Unknown)).ToList();

                // The result lists Unknown packages first, then New ones, then Modified ones,
                // following the order of these steps.
                packageReferenceStates.AddRange(unknownPackageReferenceState);

                var packageResources = new System.Collections.Generic.List<PackageResourceState>();
                foreach (var target in newItems)
                {
                    //Read remote package file info
                    var remotePackageResourceInfos = this.ReadRemotePackageResourceSummary(target);

                    var pacakgeReference = new PackageReference { PackageID = target.PackageID, Revision = target.Revision };

                    packageResources.AddRange(remotePackageResourceInfos
                                              .Select(x => new PackageResourceState(pacakgeReference, x, ResourceState.New)));

                    packageReferenceStates.Add(new PackageReferenceState(pacakgeReference, ResourceState.New));
                }

                foreach (var target in existedItems)
                {
                    //Read remote package file infos
                    var remotePackageResourceInfos = this.ReadRemotePackageResourceSummary(target);

                    //Read local package file infos
                    var path = Path.Combine(packageDirectoryPath, target.PackageID);
                    // The folder path is built from the item's PackageID as the item spells it,
                    // not from the directory name it matched ignoring case.
                    var localPackageResourceInfos = this.ReadLocalPackageResourceSummary(path);

                    // Worked example of the time test: dividing ticks by 10 gives 10 for both 105
                    // and 109 ticks, so those count as equal. When both times are null the lifted
                    // comparison finds them equal; when only one is null they differ and the file
                    // is Modified.
                    var joinedResourceInfos =
                        (from remoteResourceInfo in remotePackageResourceInfos
                         join localResourceInfo in localPackageResourceInfos on remoteResourceInfo.Path.ToLower() equals localResourceInfo.Path.ToLower()
                         where remoteResourceInfo.Type == ResourceType.File &&
                             ((remoteResourceInfo.Size != localResourceInfo.Size) || (remoteResourceInfo.ModifiedTime?.Ticks / 10 != localResourceInfo.ModifiedTime?.Ticks / 10))
                         select remoteResourceInfo).ToList();

                    var remotePaths = remotePackageResourceInfos.Select(x => x.Path.ToLower()).ToList();
                    var localPaths = localPackageResourceInfos.Select(x => x.Path.ToLower()).ToList();

                    // path1 is used because path is already declared in this loop body.
                    var unknownResourceInfos =
                        (from path1 in localPaths.Except(remotePaths)
                         join localResourceInfo in localPackageResourceInfos on path1 equals localResourceInfo.Path.ToLower()
                         select localResourceInfo).ToList();

                    var newResourceInfos =
                        (from path1 in remotePaths.Except(localPaths)
                         join remoteResourceInfo in remotePackageResourceInfos on path1 equals remoteResourceInfo.Path.ToLower()
                         select remoteResourceInfo).ToList();

                    var packageResourceStates = new System.Collections.Generic.List<PackageResourceState>();

                    var packageReference = new PackageReference { PackageID = target.PackageID, Revision = target.Revision };

                    // States are appended as Unknown, then Modified, then New, as in
                    // AnalysePackage.
                    if (unknownResourceInfos.Any() || joinedResourceInfos.Any() || newResourceInfos.Any())
                    {
                        packageResourceStates.AddRange(unknownResourceInfos.Select(x => new PackageResourceState(packageReference, x, ResourceState.Unknown)));
                        packageResourceStates.AddRange(joinedResourceInfos.Select(x => new PackageResourceState(packageReference, x, ResourceState.Modified)));
                        packageResourceStates.AddRange(newResourceInfos.Select(x => new PackageResourceState(packageReference, x, ResourceState.New)));
                    }

                    // Same virtual OS filtering as in AnalysePackage: Unknown dependent disk files
                    // are kept only when that version's generic image is Modified.
                    if (target.IsVirtualOS)
                    {
                        foreach (var i in target.TargetVersions)
                        {
                            //查找是否存在^G.vhd文件, 如果不存在,则需要舍弃掉这个磁盘涉及到的全部文件
                            var regexGenericFile = new Regex(string.Format("^{0:D3}g.vhd[x]?$", i), RegexOptions.IgnoreCase);
                            var targetItem = joinedResourceInfos.SingleOrDefault(x => regexGenericFile.IsMatch(x.Name));

                            if (targetItem == null)
                            {
                                //查找所有依赖于^G.vhd的文件
                                var regexDependentFiles = new Regex(string.Format(@"^s\d+_{0:D3}[cw].vhd[x]?$", i), RegexOptions.IgnoreCase);

                                foreach (var item in packageResourceStates.Where(x => x.ResourceInfo.Type == ResourceType.File &&
                                                                                      x.State == ResourceState.Unknown &&
                                                                                      regexDependentFiles.IsMatch(Path.GetFileName(x.ResourceInfo.Path))).ToList())
                                {
                                    // Safe to remove during the loop because the matches were
                                    // copied with ToList first.
                                    packageResourceStates.Remove(item);
                                }
                            }
                        }
                    }

                    // A package whose comparison left nothing to report gets no entry, so it
                    // appears neither as New nor as Modified.
                    if (packageResourceStates.Any())
                    {
                        packageResources.AddRange(packageResourceStates);

                        packageReferenceStates.Add(new PackageReferenceState(packageReference, ResourceState.Modified));
                    }
                }

                return new PackageAnalyseResult() { PackageReferenceStates = packageReferenceStates, PackageResourceStates = packageResources };
            }
            catch (Exception e)
            {
                Log.Error("Analyse packages failed", e);

                // A failure on any package discards the results for all of them and yields null.
                return null;
            }
        }
    }
}
