/*
 * Declares validation for host group get, add, update and delete; get and delete need only an id.
 */
using Velvenor.NetCim6.Common.HostGroupManagement;

namespace Velvenor.NetCim6.Core
{
    internal interface IHostGroupValidation
    {
        void ValidateGetHostGroup(int id);
        void ValidateAddHostGroup(HostGroupAttributes attributes);
        void ValidateUpdateHostGroup(int id, HostGroupAttributes attributes);
        void ValidateDeleteHostGroup(int id);
    }
}
