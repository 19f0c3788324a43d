using log4net;
using Velvenor.PowerShell.Execution;
using System.Collections.Generic;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// Parameter set for copying the unattend file. Unlike most environments it carries no script
    /// path. Variables may be left null.
    /// </summary>
    internal class CopyUnattendFileEnvironment : IEmptyEnvironment
    {
        #region Properties

        /// <summary>
        /// Gets or sets the unattend XML file path.
        /// </summary>
        /// <value>
        /// The unattend XML file path.
        /// </value>
        public string UnattendXmlFilePath { get; set; }

        /// <summary>
        /// Gets or sets the name of the host.
        /// </summary>
        /// <value>
        /// The name of the host.
        /// </value>
        public string HostName { get; set; }

        /// <summary>
        /// Gets or sets the variables.
        /// </summary>
        /// <value>
        /// The variables.
        /// </value>
        public IDictionary<string, string> Variables { get; set; }

        /// <summary>
        /// Gets or sets the os volume root path.
        /// </summary>
        /// <value>
        /// The os volume root path.
        /// </value>
        public string OSVolumeRootPath { get; set; }

        #endregion
    }
}
