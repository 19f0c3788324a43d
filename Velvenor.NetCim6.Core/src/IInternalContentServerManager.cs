/*
 * Adds to the content server manager a deletion event and a method completing deletion by id.
 */
using Velvenor.NetCim6.Common.ContentServerManagement;

namespace Velvenor.NetCim6.Core
{
    internal interface IInternalContentServerManager : IContentServerManager
    {
        event DeleteContentServerHandler OnDeleteContentServer;

        void CompleteDeleteContentServer(int id);
    }
}
