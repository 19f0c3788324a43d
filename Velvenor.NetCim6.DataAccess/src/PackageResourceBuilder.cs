/*
 * Converts package resources between the PackageResource entity and ResourceInfo, copying each
 * field and casting Type between int and ResourceType.
 */
using Velvenor.NetCim6.Common.PackageManagement;
using Velvenor.NetCim6.Entities;

namespace Velvenor.NetCim6.DataAccess
{
    internal static class PackageResourceBuilder
    {
        /// <summary>
        /// The package ID is taken from the caller rather than from resourceInfo.
        /// </summary>
        public static PackageResource CreatePackageResourceEntity(string packageID, ResourceInfo resourceInfo)
        {
            return new PackageResource
            {
                PackageID = packageID,
                Path = resourceInfo.Path,
                Type = (int)resourceInfo.Type,
                Size = resourceInfo.Size,
                ModifiedTime = resourceInfo.ModifiedTime
            };
        }

        /// <summary>
        /// Reverse mapping; PackageID is not carried over.
        /// </summary>
        public static ResourceInfo CreatePackageResourceInfo(PackageResource entity)
        {
            return new ResourceInfo
            {
                Path = entity.Path,
                Type = (ResourceType)entity.Type,
                Size = entity.Size,
                ModifiedTime = entity.ModifiedTime
            };
        }
    }
}
