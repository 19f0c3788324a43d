using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HostRuntimeManagement;

namespace Velvenor.NetCim6.Wcf
{
  /// <summary>
  /// The three services under one base address (http://host:port), each on its own path. The endpoints of
  /// NetCimServer and NetCimServerPublic (binding, quotas, security) come from system.serviceModel/services.
  /// </summary>
  public class WcfNetCimServerHosts
  {
    private readonly ServiceHost[] hosts;

    public WcfNetCimServerHosts(INetCimServer netCimServer, IAgentRuntimeManager agentRuntimeManager,
      IHostRuntimeManagerREST hostRuntimeManagerREST, Uri baseAddress)
    {
      // The REST service implements two contracts, so its endpoint is named here.
      var restHost = new WebServiceHost(new WcfNetCimServerREST(hostRuntimeManagerREST), new Uri(baseAddress, "NetCimServerREST"));
      restHost.AddServiceEndpoint(typeof(IWcfNetCimServerREST), new WebHttpBinding(), string.Empty);
      hosts = new[]
      {
        new ServiceHost(new WcfNetCimServer(netCimServer), new Uri(baseAddress, "NetCimServer")),
        new ServiceHost(new WcfNetCimServerPublic(agentRuntimeManager), new Uri(baseAddress, "NetCimServerPublic")),
        restHost
      };
    }

    public void Open()
    {
      foreach (var host in hosts)
        host.Open();
    }

    public void Close()
    {
      foreach (var host in hosts)
        if (host.State == CommunicationState.Opened) host.Close(); else host.Abort();
    }
  }
}
