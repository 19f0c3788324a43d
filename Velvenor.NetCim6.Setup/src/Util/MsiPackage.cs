/*
 * Package subtype for MSI packages, adding the product and upgrade codes that CreatePackage reads
 * only for this type.
 */
using System;

namespace Velvenor.NetCim6.Setup.Util
{
    public class MsiPackage : Package
    {
        public MsiPackage(string id, Version version, string displayName, string description, bool vital, bool compressed, bool permanent, int downloadSize, int packageSize,
            int installedSize, string logFilePath, string rollbackLogFilePath, bool cache, bool displayInternalUI, bool perMachine, string installCondition, bool installable, Guid productCode, Guid upgradeCode)
            : base(id, PackageType.Msi, version, displayName, description, vital, compressed, permanent, downloadSize, packageSize, installedSize, logFilePath, rollbackLogFilePath,         
            cache, displayInternalUI, perMachine, installCondition, installable)
        {
            // The product code goes into a current/target pair with only Target set, whereas the
            // upgrade code is kept as a plain Guid.
            this.ProductCode = new CurrentTargetValuePair<Guid?> { Target = productCode };
            this.UpgradeCode = upgradeCode;
        }

        public CurrentTargetValuePair<Guid?> ProductCode { get; private set; }
        public Guid UpgradeCode { get; private set; }
    }
}
