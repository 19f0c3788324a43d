using Velvenor.NetCim6.Common.HostRuntimeManagement;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// The server's host runtime calls over SOAP and the job status over REST, as one seam.
    /// </summary>
    public interface IHostRuntimeManagerEx : IHostRuntimeManager, IHostRuntimeManagerREST
    {
    }
}
