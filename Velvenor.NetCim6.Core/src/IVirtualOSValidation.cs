/*
 * Declares validation for virtual OS operations; update also receives a collection of version
 * attributes and a nullable overrideVersionFrom alongside the id and attributes.
 */
using System.Collections.Generic;
using Velvenor.NetCim6.Common.VirtualOSManagement;

namespace Velvenor.NetCim6.Core
{
    internal interface IVirtualOSValidation
    {
        void ValidateGetVirtualOS(int id);
        void ValidateAddVirtualOS(VirtualOSAttributes attributes);
        void ValidateUpdateVirtualOS(int id, VirtualOSAttributes attributes, IEnumerable<VirtualOSVersionAttributes> versions, int? overrideVersionFrom);
        void ValidateDeleteVirtualOS(int id);
    }
}
