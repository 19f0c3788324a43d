using System.Collections.Generic;
using Velvenor.NetCim6.Common.BootImageManagement;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// Write contract for boot images; each image is linked to a package.
    /// </summary>
    public interface IBootImageWriter
    {
        int AddBootImage(IBootImageAttributes attributes, string packageID, bool isDefault);
        bool SetBootImageAsDefault(int id);
        bool UpdateBootImage(int id, IBootImageAttributes attributes, bool isDefault);
        void DeleteBootImages(IEnumerable<int> ids, out List<string> packageIDs);
    }
}
