using System;

namespace Velvenor.NetCim6.DataAccess
{
    public class AllocatedPackage
    {
        public String PackageID { get; set; }

        public int PackageRevision { get; set; }

        public int ContentServerID { get; set; }
    }

    /// <summary>
    /// Start and end are given as times of day.
    /// </summary>
    public struct BusinessTimeBlock
    {
        public TimeSpan BusinessStartTime { get; set; }
        public TimeSpan BusinessEndTime { get; set; }
    }
}
