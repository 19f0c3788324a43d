using System;

namespace Velvenor.NetCim6.Agent.Core
{
    /// <summary>
    /// Interface to get the workstation's SMBios Guid.
    /// </summary>
    public interface IGetSMBiosGuid
    {
        /// <summary>
        /// Gets the workstation's SMBios Guid.
        /// </summary>
        /// <returns>The SMBios Guid.</returns>
        Guid GetSMBiosGuid();
    }
}
