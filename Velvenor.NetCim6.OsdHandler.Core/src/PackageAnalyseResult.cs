using System;
using System.Collections.Generic;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// What the package analyser found: the state of each package and of each of its resources.
    /// Kept by the download task, so it is saved with the task queue.
    /// </summary>
    [Serializable]
    public class PackageAnalyseResult
    {
        public List<PackageReferenceState> PackageReferenceStates { get; set; }

        public List<PackageResourceState> PackageResourceStates { get; set; }
    }
}
