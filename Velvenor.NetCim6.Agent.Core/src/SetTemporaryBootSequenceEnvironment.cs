using System;
using Velvenor.PowerShell.Execution;

namespace Velvenor.NetCim6.Agent.Core
{
    /// <summary>
    /// Represents a temporary boot sequence setting criteria.
    /// </summary>
    public class SetTemporaryBootSequenceEnvironment : IEmptyEnvironment
    {
        #region Properties

        /// <summary>
        /// Gets or sets the name of the OS.
        /// </summary>
        /// <value>The name of the OS.</value>
        public String OSName { get; set; }

        /// <summary>
        /// Gets or sets the script path.
        /// </summary>
        /// <value>The script path.</value>
        public String ScriptPath { get; set; }

        #endregion

        #region Constructor
        /// <summary>
        /// Creates an instance of <c>SetTemporaryBootSequenceEnvironment</c>.
        /// </summary>
        public SetTemporaryBootSequenceEnvironment() { }
        #endregion
    }
}
