/*
 * Event data naming the package that applying begins on, and whether that step is a rollback.
 */
using System;

namespace Velvenor.NetCim6.Setup.Util
{
    public class ApplyPackageBeginEventArgs : EventArgs
    {
        public string PackageID { get; set; }
        public bool IsRollback { get; set; }
    }
}
