using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Web;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HostRuntimeManagement;

namespace Velvenor.NetCim6.Wcf
{
  /// <summary>
  /// A single shared instance handles concurrent requests, so the injected manager is called from
  /// multiple threads.
  /// </summary>
  [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
  public class WcfNetCimServerREST : IWcfNetCimServerREST, IHostRuntimeManagerREST
  {
    private readonly IHostRuntimeManagerREST hostRuntimeManagerREST;
    public WcfNetCimServerREST(IHostRuntimeManagerREST hostRuntimeManagerREST)
    {
      if (hostRuntimeManagerREST == null)
      {
        throw new ArgumentNullException("hostRuntimeManagerREST");
      }

      this.hostRuntimeManagerREST = hostRuntimeManagerREST;
    }
    /// <summary>
    /// Takes the BIOS GUID as a string, as it arrives in the web request, and passes it through
    /// unparsed.
    /// </summary>
    public JobStatus? GetJobStatus(string biosGuid)
    {
      try
      {
        return hostRuntimeManagerREST.GetJobStatus(biosGuid);
      }
      catch (Exception e)
      {
        // Every failure, whatever its cause, is reported as HTTP 400 with only the exception
        // message as the response body.
        throw new WebFaultException<string>(e.Message, HttpStatusCode.BadRequest);
      }
    }
  }
}
