/*
 * Tracks the download state of every package and package resource across each content server
 * interface, and writes the table to a semicolon-separated file. The constructor builds the
 * interface list and one PackageResourceStatus row per package reference state and per resource
 * state. StartDownloadClientMonitor subscribes a handler to one download client's completion
 * event, and that handler updates the matching row for a single server interface.
 * StopDownloadClientMonitor unsubscribes it, so only one client is watched at a time. Save writes
 * a header with one column per interface, followed by one line per row.
 */
using Velvenor.NetCim6.Common.ContentServerManagement;
using Velvenor.NetCim6.Common.HostRuntimeManagement;
using Velvenor.NetCim6.Common.PackageManagement;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Velvenor.NetCim6.OsdHandler.Core.Monitoring
{
    internal class PackageResourceStatusMonitor
    {
        /// <summary>
        /// Kept so the same delegate instance can be removed from the client's event in
        /// StopDownloadClientMonitor.
        /// </summary>
        private EventHandler<DownloadFileCompletedEventArgs> downloadClientFileCompletedHandler;
        /// <summary>
        /// The client currently watched; null before the first start and after a stop.
        /// </summary>
        private IDownloadClient downloadClient;

        /// <summary>
        /// All content server interfaces; Save builds its per-interface header columns in this
        /// list's order.
        /// </summary>
        private List<ContentServerDownloadInterface> contentServers;

        /// <summary>
        /// One row per package and per resource; SetResourceState looks rows up by name, ignoring
        /// case.
        /// </summary>
        private List<PackageResourceStatus> statusEntries;

        /// <summary>
        /// The map's keys become the content servers, and each status row also receives the whole
        /// map and the interface list.
        /// </summary>
        public PackageResourceStatusMonitor(PackageAnalyseResult packageAnalyseResult, Dictionary<ContentServer, List<PackageReference>> contentServerPackageMap)
        {
            Dictionary<ContentServer, List<PackageReference>>.KeyCollection internalContentServers = contentServerPackageMap.Keys;

            // get content servers
            contentServers = new List<ContentServerDownloadInterface>();
            // Every server gets a multicast internal interface, then an HTTP internal one; HTTP
            // external ones follow. Example: two servers, one with an ExternalName, give 2 + 2 + 1
            // = 5 interfaces.
            internalContentServers.ToList().ForEach(x => contentServers.Add(new ContentServerDownloadInterface() { ContentServer = x, InterfaceType = ContentServerInterfaceType.Internal, DownloadClientType = DownloadClientType.Multicast }));
            internalContentServers.ToList().ForEach(x => contentServers.Add(new ContentServerDownloadInterface() { ContentServer = x, InterfaceType = ContentServerInterfaceType.Internal, DownloadClientType = DownloadClientType.Http }));
            // Servers with a null or empty ExternalName get no external interface.
            internalContentServers.ToList().Where(x => !string.IsNullOrEmpty(x.ExternalName)).ToList().ForEach(x => contentServers.Add(new ContentServerDownloadInterface() { ContentServer = x, InterfaceType = ContentServerInterfaceType.External, DownloadClientType = DownloadClientType.Http }));

            statusEntries = new List<PackageResourceStatus>();
            // Package rows are named by package ID alone, typed Directory, with no size or
            // modified time.
            statusEntries.AddRange(packageAnalyseResult.PackageReferenceStates.Select(x => new PackageResourceStatus(x.PackageReference.PackageID, ResourceType.Directory, x.State, null, null, x.PackageReference, contentServerPackageMap, contentServers)));
            // Resource rows are named package ID, a backslash, then resource path, e.g.
            // P1\setup.exe for ID P1 and path setup.exe; the too-small list and completion events
            // must produce names in this same form.
            statusEntries.AddRange(packageAnalyseResult.PackageResourceStates.Select(x => new PackageResourceStatus(
                string.Format(@"{0}\{1}", x.PackageReference.PackageID, x.ResourceInfo.Path), x.ResourceInfo.Type, x.State, x.ResourceInfo.Size, x.ResourceInfo.ModifiedTime, x.PackageReference, contentServerPackageMap, contentServers)));
        }

        /// <summary>
        /// Finds the first row whose name matches ignoring case, then the first interface on that
        /// row with the same server ID, client type and interface type, and stores the state and
        /// message there. Throws ArgumentException if either lookup finds nothing. Only a
        /// successful download marks the row's task Done; any other state leaves the task state as
        /// it was.
        /// </summary>
        private void SetResourceState(string name, int contentServerID, ContentServerInterfaceType interfaceType, DownloadClientType downloadClientType, DownloadState downloadState, string errorMessage = null)
        {
            PackageResourceStatus resourceStatus = statusEntries.Where(x => x.ResourceName.Equals(name, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
            if (resourceStatus == null)
            {
                throw new ArgumentException("Unknown resource", "name");
            }
            PackageResourceContentServerStatus contentServerStatus = resourceStatus.ContentServerStates.Where(x => x.ContentServerDownloadInterface.ContentServer.ID == contentServerID && x.ContentServerDownloadInterface.DownloadClientType == downloadClientType && x.ContentServerDownloadInterface.InterfaceType == interfaceType).FirstOrDefault();
            if (contentServerStatus == null)
            {
                throw new ArgumentException("Unknown content server", "contentServerName");
            }
            contentServerStatus.DownloadState = downloadState;
            // errorMessage defaults to null, so a later non-error state clears an earlier message.
            contentServerStatus.ErrorMessage = errorMessage;
            if (downloadState == DownloadState.SuccessfullyDownloaded)
            {
                resourceStatus.ResourceTaskState = ResourceTaskState.Done;
            }
        }

        public void StartDownloadClientMonitor(IDownloadClient downloadClient, int contentServerID, ContentServerInterfaceType interfaceType, DownloadClientType downloadClientType, IEnumerable<PackageResource> tooSmallResources = null)
        {
            // Either field being set means an earlier monitor is still attached; it is stopped so
            // its handler no longer fires.
            if (downloadClientFileCompletedHandler != null || this.downloadClient != null)
            {
                StopDownloadClientMonitor();
            }
            // Resources skipped as too small never produce completion events, so they are marked
            // here for this interface instead.
            if (tooSmallResources != null)
            {
                tooSmallResources.ToList().ForEach(x =>
                {
                    // Built in the same form as the constructor's resource row names so the lookup
                    // can match.
                    string resourceName = String.Format(@"{0}\{1}", x.PackageReference.PackageID, x.ResourceInfo.Path);
                    try
                    {
                        // The empty catch skips a name or interface the table does not know and
                        // moves on to the next resource.
                        SetResourceState(resourceName, contentServerID, interfaceType, downloadClientType, DownloadState.SizeSmallerThanMinimumFileSize);
                    }
                    catch { }
                });
            }

            // Stored so StopDownloadClientMonitor can unsubscribe from this same client.
            this.downloadClient = downloadClient;

            // The lambda captures this call's server ID, interface type and client type, so every
            // completion from this client is credited to that one interface.
            downloadClientFileCompletedHandler = (sender, e) =>
            {
                // A null Exception counts as success; otherwise the row gets DownloadError with
                // the exception's message.
                DownloadState downloadState = e.Exception == null ? DownloadState.SuccessfullyDownloaded : DownloadState.DownloadError;
                string errorMessage = e.Exception == null ? null : e.Exception.Message;
                try
                {
                    // e.FileName must equal a row name such as P1\setup.exe; the catch drops a
                    // completion that matches no row.
                    SetResourceState(e.FileName, contentServerID, interfaceType, downloadClientType, downloadState, errorMessage);
                }
                catch { }
            };
            this.downloadClient.DownloadFileCompleted += downloadClientFileCompletedHandler;
        }

        /// <summary>
        /// Unsubscribes the stored handler and clears both fields; it dereferences downloadClient
        /// directly, so it needs an active monitor.
        /// </summary>
        public void StopDownloadClientMonitor()
        {
            downloadClient.DownloadFileCompleted -= downloadClientFileCompletedHandler;
            downloadClient = null;
            downloadClientFileCompletedHandler = null;
        }

        /// <summary>
        /// Creates or overwrites the file at path and writes semicolon-joined lines: seven fixed
        /// header columns plus one per interface, then one line per row with the fixed fields
        /// followed by a value for each entry in that row's ContentServerStates.
        /// </summary>
        public void Save(string path)
        {
            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter writer = new StreamWriter(fs))
                {
                    // header
                    List<string> headerList = new List<string>() { "ResourceName", "ResourceType", "FileSize", "ModifiedTime", "ResourceState", "ResourceTaskAction", "ResourceTaskState" };
                    contentServers.ForEach(x =>
                    {
                        // The InternalName comes from the cast to ContentServerAttributes; for
                        // example, an HTTP external interface of server SRV1 yields the column
                        // Http_SRV1_External_State.
                        string v = string.Format("{0}_{1}_{2}", x.DownloadClientType, ((ContentServerAttributes)x.ContentServer).InternalName, x.InterfaceType);
                        headerList.Add(string.Format("{0}_State", v));
                    });
                    writer.WriteLine(string.Join(";", headerList.ToArray()));

                    // entries
                    this.statusEntries.ForEach(x =>
                    {
                        // A missing size or modified time becomes an empty field; times are
                        // written in the yyyy.MM.dd HH:mm:ss format.
                        List<string> entry = new List<string>() { x.ResourceName, x.ResourceType.ToString(), x.FileSize.HasValue ? x.FileSize.ToString() : string.Empty,
                            x.ModifiedTime.HasValue ? x.ModifiedTime.Value.ToString("yyyy.MM.dd HH:mm:ss") : string.Empty, x.ResourceState.ToString(), x.ResourceTaskAction.ToString(), x.ResourceTaskState.ToString()};
                        // A row with no content server states ends after its seven fixed fields.
                        if (x.ContentServerStates != null)
                        {
                            x.ContentServerStates.ForEach(y =>
                            {
                                string v = y.DownloadState.ToString();
                                // An error is written with its message after a colon, e.g.
                                // DownloadError: timeout; None becomes an empty field, and any
                                // other state is written by name.
                                if (y.DownloadState == DownloadState.DownloadError)
                                {
                                    v = string.Format("{0}: {1}", v, y.ErrorMessage);
                                }
                                else if (y.DownloadState == DownloadState.None)
                                {
                                    v = string.Empty;
                                }

                                entry.Add(v);
                            });

                        }

                        // Joined with semicolons, like the header line.
                        writer.WriteLine(string.Join(";", entry.ToArray()));

                    });
                }
            }
        }
    }

    /// <summary>
    /// The kind of download client a content server interface uses.
    /// </summary>
    internal enum DownloadClientType
    {
        Multicast = 0,
        Http
    }
    /// <summary>
    /// External interfaces are created only for servers that have an ExternalName.
    /// </summary>
    internal enum ContentServerInterfaceType 
    {
        Internal = 0,
        External
    }

    /// <summary>
    /// Per-interface outcome for a row; Save writes None as an empty field and DownloadError with
    /// its message.
    /// </summary>
    internal enum DownloadState
    {
        None = 0,
        SuccessfullyDownloaded,
        DownloadError,
        ResourceAvailable,
        ResourceNotAvailable,
        SizeSmallerThanMinimumFileSize
    }

    /// <summary>
    /// Task progress of a row; SetResourceState sets Done after a successful download.
    /// </summary>
    internal enum ResourceTaskState
    {
        Open = 0, Done
    }

    /// <summary>
    /// Action stored on a row and written by Save; this class never sets it.
    /// </summary>
    internal enum ResourceTaskAction
    {
        Unknown = 0, Create, Download, Delete, None
    }
}
