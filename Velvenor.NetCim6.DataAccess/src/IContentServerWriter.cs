/*
 * Declares adding, updating and deleting content servers; deletion takes a single ID rather than a
 * list, unlike the action writer.
 */
using Velvenor.NetCim6.Common.ContentServerManagement;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// Write contract for content servers.
    /// </summary>
    public interface IContentServerWriter
    {
        int AddContentServer(IContentServerAttributes attributes);
        bool UpdateContentServer(int id, IContentServerAttributes attributes);
        void DeleteContentServer(int id);
    }
}
