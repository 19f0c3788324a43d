/*
 * Declares the read side for boot images: paged listing with filter and ordering, lookups, and
 * existence and name checks.
 */
using System.Collections.Generic;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.BootImageManagement;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// Read contract for boot images.
    /// </summary>
    public interface IBootImageReader
    {
        ListResult<BootImage> ListBootImages(BootImageFilter filter = null, IEnumerable<OrderDefinition<BootImagePropertyName>> orderDefinitions = null, int skip = 0, int take = 1000);
        BootImage GetDefaultBootImage();
        BootImage GetBootImage(int id);
        bool BootImagesExist(IEnumerable<int> ids, out ICollection<int> unknownBootImageIDs);
        /// <summary>
        /// idToExclude has no default here, so callers always pass it, null included.
        /// </summary>
        bool BootImageNameExists(string name, int? idToExclude);
    }
}
