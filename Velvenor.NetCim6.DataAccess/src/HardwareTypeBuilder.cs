using Velvenor.NetCim6.Common.HardwareTypeManagement;
using Entities = Velvenor.NetCim6.Entities;

namespace Velvenor.NetCim6.DataAccess
{
    internal static class HardwareTypeBuilder
    {
        public static HardwareType CreateHardwareType(Entities.HardwareType entity, int referencedHosts)
        {
            var hardwareType = new HardwareType()
            {
                Name = entity.Name,
                Description = entity.Description,
                ID = entity.ID,
                CreationTime = entity.CreationTime
            };

            hardwareType.ReferencedDriverCollections = entity.DriverCollection.Count;
            hardwareType.ReferencedHosts = referencedHosts;

            return hardwareType;
        }
    }
}
