using System;
using System.Collections.Generic;
using System.Linq;
using Velvenor.NetCim6.Common.ContentServerManagement;
using Velvenor.NetCim6.Common.HostRuntimeManagement;
using Velvenor.NetCim6.Common.PackageManagement;

namespace Velvenor.NetCim6.OsdHandler.Core.Monitoring
{
    /// <summary>
    /// One way of downloading from a content server: its interface and the client type used.
    /// </summary>
    internal class ContentServerDownloadInterface
    {
        public ContentServer ContentServer { get; set; }

        public ContentServerInterfaceType InterfaceType { get; set; }

        public DownloadClientType DownloadClientType { get; set; }
    }

    /// <summary>
    /// The download state of one resource on one content server interface.
    /// </summary>
    internal class PackageResourceContentServerStatus
    {
        public ContentServerDownloadInterface ContentServerDownloadInterface { get; set; }

        public DownloadState DownloadState { get; set; }

        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// A package or package resource, what is to be done with it, and its state on every content
    /// server interface. An interface starts as ResourceAvailable when the server holds the package
    /// revision, else as ResourceNotAvailable.
    /// </summary>
    internal class PackageResourceStatus
    {
        public PackageResourceStatus(string resourceName, ResourceType resourceType, ResourceState resourceState, long? fileSize, DateTime? modifiedTime,
            PackageReference packageReference, Dictionary<ContentServer, List<PackageReference>> contentServerPackageMap, List<ContentServerDownloadInterface> contentServers)
        {
            ResourceName = resourceName;
            ResourceType = resourceType;
            ResourceState = resourceState;
            FileSize = fileSize;
            ModifiedTime = modifiedTime;

            // Unknown resources are deleted, directories created and files downloaded.
            ResourceTaskAction = resourceState == ResourceState.Unknown ? ResourceTaskAction.Delete
                : resourceType == ResourceType.Directory ? ResourceTaskAction.Create : ResourceTaskAction.Download;
            ResourceTaskState = ResourceTaskAction == ResourceTaskAction.Download ? ResourceTaskState.Open : ResourceTaskState.Done;

            ContentServerStates = contentServers.Select(x => new PackageResourceContentServerStatus
            {
                ContentServerDownloadInterface = x,
                DownloadState = contentServerPackageMap[x.ContentServer].Contains(packageReference) ? DownloadState.ResourceAvailable : DownloadState.ResourceNotAvailable
            }).ToList();
        }

        public string ResourceName { get; private set; }

        public ResourceType ResourceType { get; private set; }

        public ResourceState ResourceState { get; private set; }

        public long? FileSize { get; private set; }

        public DateTime? ModifiedTime { get; private set; }

        public ResourceTaskAction ResourceTaskAction { get; private set; }

        public ResourceTaskState ResourceTaskState { get; set; }

        public List<PackageResourceContentServerStatus> ContentServerStates { get; private set; }
    }
}
