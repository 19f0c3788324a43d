/*
 * Flattened package reference; IsVirtualOS and TargetVersions come from the sequences'
 * boot-environment references.
 */
using System.Collections.Generic;

namespace Velvenor.NetCim6.OsdHandler.Core {
    public class PackageReferenceItem {
        public string PackageID { get; set; }
        public int Revision { get; set; }
        public bool IsVirtualOS { get; set; }
        public List<int> TargetVersions { get; set; } 
    }
}
