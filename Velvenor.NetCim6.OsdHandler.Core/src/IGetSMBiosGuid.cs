/*
 * Contract returning the computer's SMBIOS GUID as a System.Guid.
 */
using System;

namespace Velvenor.NetCim6.OsdHandler.Core
{
	public interface IGetSMBiosGuid
    {
        Guid GetSMBiosGuid();
    }
}
