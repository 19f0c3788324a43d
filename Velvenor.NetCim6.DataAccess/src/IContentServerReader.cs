/*
 * Declares listing and single lookup of content servers, both given a permission reader, plus
 * checks on internal names and IDs.
 */
using System.Collections.Generic;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.ContentServerManagement;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// Read contract for content servers; the permission reader is passed per call.
    /// </summary>
    public interface IContentServerReader
    {
        /// <summary>
        /// skip and take default to 0 and 1000, as in the other readers.
        /// </summary>
        ListResult<ContentServer> ListContentServers(IRuntimePermissionReader permissionReader, ContentServerFilter filter = null, IEnumerable<OrderDefinition<ContentServerPropertyName>> orderDefinitions = null, int skip = 0, int take = 1000);
        ContentServer GetContentServer(IRuntimePermissionReader permissionReader, int id);
        /// <summary>
        /// idToExclude defaults to null, so callers can omit it.
        /// </summary>
        bool CheckContentServerInternalNameExists(string internalName, int? idToExclude = null);
        bool CheckContentServerIDsExist(IEnumerable<int> ids, out ICollection<int> unknownIDs);
    }
}
