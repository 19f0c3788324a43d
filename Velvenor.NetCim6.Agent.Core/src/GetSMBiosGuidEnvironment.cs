using Velvenor.PowerShell.Execution;

namespace Velvenor.NetCim6.Agent.Core
{
    /// <summary>
    /// Provides environment information for getting the workstation
    /// SMBios Guid.
    /// </summary>
    class GetSMBiosGuidEnvironment : IEmptyEnvironment
    {
        #region Constructor

        /// <summary>
        /// Creates an instance of <c>GetSMBiosGuidEnvironment</c>.
        /// </summary>
        public GetSMBiosGuidEnvironment() { }

        #endregion
    }
}
