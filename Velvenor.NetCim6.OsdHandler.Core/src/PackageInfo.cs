namespace Velvenor.NetCim6.OsdHandler.Core
{
    public class PackageInfo
    {
        public string PackageID { get; set; }

        public int Revision { get; set; }
    }
}
