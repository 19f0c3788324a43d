using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Text.RegularExpressions;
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
        // message, as the status description (no line breaks, so it stays one status line): Mono has
        // no WebFaultException<T>, the body stays null.
        var response = WebOperationContext.Current.OutgoingResponse;
        response.StatusCode = HttpStatusCode.BadRequest;
        response.StatusDescription = Regex.Replace(e.Message, @"\p{Cc}", " ");
        return null;
      }
    }
  }
}
