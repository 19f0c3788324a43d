/*
 * Maps virtual OS rows to the common VirtualOS model and builds new rows from attributes. Reading
 * turns the stored integer OS version and architecture back into their enums, builds the package
 * through PackageBuilder and copies each version row. Creating a row sets its creation and
 * modification time to the same UTC instant.
 */
using System.Linq;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.VirtualOSManagement;

namespace Velvenor.NetCim6.DataAccess
{
    internal static class VirtualOSBuilder
    {
        #region Public Methods

        /// <summary>
        /// The versions are listed in ascending version order.
        /// </summary>
        public static VirtualOS CreateVirtualOS(Entities.VirtualOS entity)
        {
            return new VirtualOS()
            {
                Name = entity.Name,
                Description = entity.Description,
                OSVersion = (OSVersion)entity.OSVersion,
                OSArchitecture = (OSArchitecture)entity.OSArchitecture,
                ID = entity.ID,
                Package = PackageBuilder.CreatePackage(entity.Package),
                CreationTime = entity.CreationTime,
                ModifiedTime = entity.ModifiedTime,
                PackageDistributionState = entity.PackageDistributionState.GetPackageDistributionSummaryState(),
                Versions = entity.VirtualOSVersion.OrderBy(x => x.Version).Select(x => new VirtualOSVersion
                {
                    Version = x.Version,
                    Description = x.Description,
                    ID = x.ID,
                    CreationTime = x.CreationTime,
                    ModifiedTime = x.ModifiedTime
                }).ToList()
            };
        }

        public static Entities.VirtualOS CreateVirtualOSEntity(VirtualOSAttributes attributes, string packageID)
        {
            var now = System.DateTime.UtcNow;
            return new Entities.VirtualOS()
            {
                Name = attributes.Name,
                Description = string.IsNullOrWhiteSpace(attributes.Description) ? null : attributes.Description,
                OSVersion = (int)attributes.OSVersion,
                OSArchitecture = (int)attributes.OSArchitecture,
                PackageID = packageID,
                CreationTime = now,
                ModifiedTime = now
            };
        }

        #endregion
    }
}
