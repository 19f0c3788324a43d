/*
 * Read-only host settings: name, BIOS GUID, the ids of its host group and hardware type, and its
 * variable allocations.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.ServiceModel;

namespace Velvenor.NetCim6.Common.HostManagement
{
    public interface IHostAttributes
    {
        string Name { get; }
        Guid BiosGuid { get; }
        int HostGroupID { get; }
        int HardwareTypeID { get; }
        ICollection<VariableAllocation> VariableAllocations { get; }
    }
}
