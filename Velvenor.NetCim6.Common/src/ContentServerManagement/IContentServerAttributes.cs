/*
 * Read-only content server settings: internal and external names, each paired with its own SSL
 * flag, plus a description and a business time definition.
 */
using System.ServiceModel;

namespace Velvenor.NetCim6.Common.ContentServerManagement
{
    public interface IContentServerAttributes
    {
        string InternalName { get; }
        bool InternalSslEnabled { get; }
        string ExternalName { get; }
        bool ExternalSslEnabled { get; }
        string Description { get; }
        BusinessTimeDefinition BusinessTimeDefinition { get; }
    }
}
