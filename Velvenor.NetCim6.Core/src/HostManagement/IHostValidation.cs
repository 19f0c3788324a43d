/*
 * Declares host validation for get and update by id and add by attributes, plus a separate check
 * on how many hosts are added, and batch id checks for deletion and flag reset.
 */
using System.Collections.Generic;
using Velvenor.NetCim6.Common.HostManagement;

namespace Velvenor.NetCim6.Core.HostManagement
{
    internal interface IHostValidation
    {
        void ValidateGetHost(int id);
        void ValidateAddHost(HostAttributes attributes);
        void ValidateAddingANumberOfHost(int numberOfHostsToAdd);
        void ValidateUpdateHost(int id, HostAttributes attributes);
        void ValidateDeleteHosts(IEnumerable<int> ids);
        void ValidateResetConfigChangedFlag(IEnumerable<int> ids);
    }
}
