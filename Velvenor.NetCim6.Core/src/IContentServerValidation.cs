/*
 * Declares validation for content server get, add, update and delete; get and delete take only an
 * id, update takes both.
 */
using Velvenor.NetCim6.Common.ContentServerManagement;

namespace Velvenor.NetCim6.Core
{
    internal interface IContentServerValidation
    {
        void ValidateGetContentServer(int id);
        void ValidateAddContentServer(ContentServerAttributes attributes);
        void ValidateUpdateContentServer(int id, ContentServerAttributes attributes);
        void ValidateDeleteContentServer(int id);
    }
}
