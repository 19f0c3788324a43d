/*
 * Plain holder pairing a package ID with the error code its applying ended with.
 */
namespace Velvenor.NetCim6.Setup.Util
{
    public class ApplyPackageCompletedEventArgs
    {
        public string PackageID { get; set; }
        public int ErrorCode { get; set; }
    }
}
