/*
 * Opens a WCF channel to the NetCim server and hands out manager objects that all share that one
 * channel. A constructor either reads the endpoint from configuration or builds a basic HTTP
 * binding and an address from a server name and port, optionally attaching Windows credentials.
 * The factory and its channel are created in the constructor and live until Dispose. Each manager
 * property wraps the current channel in a new client-side manager on every access. Dispose closes
 * the channel before its factory, after which the properties get a null channel.
 */
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.BootImageManagement;
using Velvenor.NetCim6.Common.ConfigManagement;
using Velvenor.NetCim6.Common.ContentServerManagement;
using Velvenor.NetCim6.Common.DeploymentActionManagement;
using Velvenor.NetCim6.Common.DeploymentSequenceManagement;
using Velvenor.NetCim6.Common.DriverCollectionManagement;
using Velvenor.NetCim6.Common.HardwareTypeManagement;
using Velvenor.NetCim6.Common.HostGroupManagement;
using Velvenor.NetCim6.Common.HostJobManagement;
using Velvenor.NetCim6.Common.HostManagement;
using Velvenor.NetCim6.Common.HostRuntimeManagement;
using Velvenor.NetCim6.Common.Licensing;
using Velvenor.NetCim6.Common.LogManagement;
using Velvenor.NetCim6.Common.PackageManagement;
using Velvenor.NetCim6.Common.Permission;
using Velvenor.NetCim6.Common.ServerRuntimeManagement;
using Velvenor.NetCim6.Common.SystemActionManagement;
using Velvenor.NetCim6.Common.VirtualOSManagement;
using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Velvenor.NetCim6.Client
{
  /// <summary>
  /// Provides access to the NetCim Server via WCF.
  /// </summary>
  public class NetCimServerProxy : INetCimServer, IDisposable
  {
    /// <summary>
    /// Set once the WCF objects are closed, so that repeated Dispose calls do nothing.
    /// </summary>
    private bool disposed;
    private ChannelFactory<IWcfNetCimServer> channelFactory;
    private IWcfNetCimServer channel;
    /// <summary>
    /// Serializes the close-or-abort calls when Dispose is reached from more than one thread.
    /// </summary>
    private readonly object lockObject = new object();

    #region INetCimServer

    /// <summary>
    /// The channel serves as every manager interface, so each property only wraps it in a new
    /// object per access. After Dispose the channel is null, and wrappers such as HostManager
    /// reject that with ArgumentNullException.
    /// </summary>
    public IBootImageManager BootImageManager
    { get { return new BootImageManager(channel); } }

    public IConfigManager ConfigManager
    { get { return new ConfigManager(channel); } }

    public IContentServerManager ContentServerManager
    { get { return new ContentServerManager(channel); } }

    public IDeploymentActionManager DeploymentActionManager
    { get { return new DeploymentActionManager(channel); } }

    public IDeploymentSequenceManager DeploymentSequenceManager
    { get { return new DeploymentSequenceManager(channel); } }

    public IDriverCollectionManager DriverCollectionManager
    { get { return new DriverCollectionManager(channel); } }

    public IHardwareTypeManager HardwareTypeManager
    { get { return new HardwareTypeManager(channel); } }

    public IHostManager HostManager
    { get { return new HostManager(channel); } }

    public IHostGroupManager HostGroupManager
    { get { return new HostGroupManager(channel); } }

    public IHostJobManager HostJobManager
    { get { return new HostJobManager(channel); } }

    public IHostRuntimeManager HostRuntimeManager
    { get { return new HostRuntimeManager(channel); } }

    public ILicenseManager LicenseManager
    { get { return new LicenseManager(channel); } }

    public ILogManager LogManager
    { get { return new LogManager(channel); } }

    public IPackageManager PackageManager
    { get { return new PackageManager(channel); } }

    public IPackageDistributionManager PackageDistributionManager
    { get { return new PackageDistributionManager(channel); } }

    public IPermissionManager PermissionManager
    { get { return new PermissionManager(channel); } }

    public IServerRuntimeManager ServerRuntimeManager
    { get { return new ServerRuntimeManager(channel); } }

    public ISystemActionManager SystemActionManager
    { get { return new SystemActionManager(channel); } }

    public IVirtualOSManager VirtualOSManager
    { get { return new VirtualOSManager(channel); } }

    #endregion

    public NetCimServerProxy(NetworkCredential credential)
    {
      if (credential == null)
        throw new ArgumentNullException("credential");

      // The "*" name makes WCF take this contract's client endpoint from the application
      // configuration, so address, binding and security come from there. Only the Windows client
      // credential is set in code.
      channelFactory = new ChannelFactory<IWcfNetCimServer>("*");
      channelFactory.Credentials.Windows.ClientCredential = credential;
      channel = channelFactory.CreateChannel();
    }

    public NetCimServerProxy()
    {
      channelFactory = new ChannelFactory<IWcfNetCimServer>("*");
      channel = channelFactory.CreateChannel();
    }

    public NetCimServerProxy(string serverName, int serverPort = 80)
    {
      var endpointAddress = CreateEndpointAddress(serverName, serverPort);
      var binding = CreateBasicHttpBinding();

      // Use Windows-based (Negotiate or NTLM) authentication in intranet (and VPN) environments.
      binding.Security.Transport.ClientCredentialType = Type.GetType("Mono.Runtime") != null ? HttpClientCredentialType.None : System.ServiceModel.HttpClientCredentialType.Windows;

      // No credential is set on the factory here, so outside Mono the Windows authentication
      // presents the identity of the current process.
      channelFactory = new ChannelFactory<IWcfNetCimServer>(binding, endpointAddress);
      channel = channelFactory.CreateChannel();
    }

    public NetCimServerProxy(NetworkCredential credential, string serverName, int serverPort = 80)
    {
      if (credential == null)
        throw new ArgumentNullException("credential");

      var endpointAddress = CreateEndpointAddress(serverName, serverPort);
      var binding = CreateBasicHttpBinding();

      // Use Windows-based (Negotiate or NTLM) authentication in intranet (and VPN) environments.
      binding.Security.Transport.ClientCredentialType = Type.GetType("Mono.Runtime") != null ? HttpClientCredentialType.None : HttpClientCredentialType.Windows;

      channelFactory = new ChannelFactory<IWcfNetCimServer>(binding, endpointAddress);
      // The credential has to be set on the factory before CreateChannel, because the channel
      // takes its credentials from the factory when it is created.
      channelFactory.Credentials.Windows.ClientCredential = credential;
      channel = channelFactory.CreateChannel();
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only the disposing path releases anything. Called with false, it leaves the WCF objects
    /// alone and the disposed flag stays unset.
    /// </summary>
    private void Dispose(bool disposing)
    {
      if (!disposed)
      {
        if (disposing)
        {
          lock (lockObject)
          {
            // The channel is closed before its factory, because closing the factory also closes
            // the channels it created.
            if (channel != null)
              CloseOrAbort((IClientChannel)channel);

            if (channelFactory != null)
              CloseOrAbort(channelFactory);
          }

          channel = null;
          channelFactory = null;
          disposed = true;
        }
      }
    }

    /// <summary>
    /// Close throws on a faulted communication object, so a faulted one is aborted instead. Any
    /// other state gets a graceful Close, which can itself throw on a timeout or a communication
    /// error.
    /// </summary>
    internal static void CloseOrAbort(ICommunicationObject communicationObject)
    {
      if (communicationObject.State == CommunicationState.Faulted)
        communicationObject.Abort();
      else
        communicationObject.Close();
    }

    private EndpointAddress CreateEndpointAddress(string serverName, int serverPort)
    {
      return new EndpointAddress(
	new Uri(string.Format("http://{0}:{1}/NetCimServer", serverName, serverPort)),
	EndpointIdentity.CreateSpnIdentity(string.Format("HTTP/{0}:{1}/NetCimServer", serverName, serverPort)));
    }

    /// <summary>
    /// TransportCredentialOnly sends Windows credentials over plain HTTP, which is why the scheme
    /// is http and not https. Mono can't sign in with Windows credentials: there the binding and
    /// the constructors take security None.
    /// </summary>
    private static BasicHttpBinding CreateBasicHttpBinding()
    {
      // Every size limit and reader quota is raised to int.MaxValue so that large messages, such
      // as long lists or streamed templates, are not rejected by WCF's much smaller default
      // limits.
      return new BasicHttpBinding(Type.GetType("Mono.Runtime") != null ? BasicHttpSecurityMode.None : BasicHttpSecurityMode.TransportCredentialOnly)
	{
	  MaxBufferPoolSize = int.MaxValue,
	  MaxBufferSize = int.MaxValue,
	  MaxReceivedMessageSize = int.MaxValue,
	  ReaderQuotas =
	  {
	    MaxDepth = int.MaxValue,
	    MaxStringContentLength = int.MaxValue,
	    MaxArrayLength = int.MaxValue,
	    MaxBytesPerRead = int.MaxValue,
	    MaxNameTableCharCount = int.MaxValue
	  }
	};
    }
  }
}
