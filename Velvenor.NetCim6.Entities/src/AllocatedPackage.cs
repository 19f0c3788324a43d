/*
 * Pairs a content server ID with a package ID and revision, with no navigation properties.
 */
namespace Velvenor.NetCim6.Entities
{
    public partial class AllocatedPackage
    {
        public int ContentServerID { get; set; }
        public string PackageID { get; set; }
        public int PackageRevision { get; set; }
    }
}
