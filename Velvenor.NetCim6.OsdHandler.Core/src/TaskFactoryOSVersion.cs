using System.Collections.Generic;
using System.Linq;
using Velvenor.NetCim6.Common;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    public partial class TaskFactory
    {
        /// <summary>
        /// Windows generations in ascending order: a client and a server version of one generation
        /// share a boot manager.
        /// </summary>
        private static readonly OSVersion[][] OSGenerations =
        {
            new[] { OSVersion.Win7, OSVersion.Win2008R2 },
            new[] { OSVersion.Win8, OSVersion.Win2012 },
            new[] { OSVersion.Win81, OSVersion.Win2012R2 },
            new[] { OSVersion.Win10, OSVersion.Win10Srv }
        };

        /// <summary>
        /// The version of the newest generation among the given ones, whose boot files start all the
        /// others; the client version wins within a generation.
        /// </summary>
        public static OSVersion GetHighestVirtualOSConfig(IEnumerable<OSVersion> osVersions)
        {
            return osVersions.OrderByDescending(x => OSGenerations.TakeWhile(g => !g.Contains(x)).Count()).ThenBy(x => x).First();
        }
    }
}
