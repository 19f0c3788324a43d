/*
 * Maps between database package rows and the shared Package model. CreatePackage copies a stored
 * row into the model, and CreatePackageEntity builds the row for a newly added package.
 */
using Velvenor.NetCim6.Common.PackageManagement;
using Entities = Velvenor.NetCim6.Entities;

namespace Velvenor.NetCim6.DataAccess
{
    internal static class PackageBuilder
    {
        #region public members

        public static Package CreatePackage(Entities.Package entity)
        {
            var package =
                new Package
                {
                    ID = entity.ID,
                    Revision = entity.Revision,
                    RevisionTime = entity.RevisionTime,
                    EntityID = entity.EntityID ?? 0,
                    EntityType = (EntityType)(entity.EntityType ?? 1),
                    EntityName = entity.EntityName
                };

            return package;
        }

        public static Entities.Package CreatePackageEntity(string id, System.DateTime creationTime)
        {
            // A new package starts at revision 0 and leaves its entity columns null, so reading it
            // back through CreatePackage gives EntityID 0.
            return new Entities.Package
            {
                ID = id,
                Revision = 0,
                RevisionTime = creationTime
            };
        }
        #endregion
    }
}
