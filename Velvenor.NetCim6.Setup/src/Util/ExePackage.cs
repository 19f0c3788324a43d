/*
 * Package subtype for executable packages; it adds no data of its own.
 */
using System;

namespace Velvenor.NetCim6.Setup.Util
{
    public class ExePackage : Package
    {
        /// <summary>
        /// Type is fixed to PackageType.Exe; every other argument passes unchanged to the Package
        /// constructor.
        /// </summary>
        public ExePackage(string id, Version version, string displayName, string description, bool vital, bool compressed, bool permanent, int downloadSize, int packageSize,
            int installedSize, string logFilePath, string rollbackLogFilePath, bool cache, bool displayInternalUI, bool perMachine, string installCondition, bool installable)
            : base(id, PackageType.Exe, version, displayName, description, vital, compressed, permanent, downloadSize, packageSize, installedSize, logFilePath, rollbackLogFilePath,
            cache, displayInternalUI, perMachine, installCondition, installable)
        {
        }
    }
}
