using System;
using System.Configuration;
using System.Data.Entity.Core.EntityClient;
using Velvenor.NetCim6.Core;
using Velvenor.NetCim6.Entities;
using Velvenor.NetCim6.Wcf;
using WindowsSignIn;

namespace Velvenor.NetCim6.Tests
{
    /// <summary>
    /// The server's three services opened as its service opens them, at the appSetting BaseAddress over
    /// loopback, serving a core the test builds behind the licence check with a licence it makes, on a
    /// fresh database. Test classes that need the server derive from this and call Serve.
    /// </summary>
    public abstract class HostedServer : CoreRows, IDisposable
    {
        protected static readonly Uri BaseAddress = new Uri(ConfigurationManager.AppSettings["BaseAddress"]);
        protected readonly TestDatabase db = new TestDatabase();
        private readonly NetCimServer server = new NetCimServer();
        private WcfNetCimServerHosts hosts;

        static HostedServer()
        {
            CallerIdentity.Install();
            // A service host of the test's own (not the server's first) loads System.Web under Mono; EF then finds the
            // res://* model through ASP.NET's BuildManager, which swaps in the web configuration, with no appSettings.
            // Loading the model first keeps it out.
            typeof(NetCimEntities).Assembly.GetName();
            using (var connection = new EntityConnection("name=NetCimEntities"))
                connection.GetMetadataWorkspace();
        }

        protected void Serve(bool limited = false)
        {
            Core = new ServerCore(TestConfig(db.Folder), License());
            Administrator(ConfigurationManager.AppSettings["CallerSid"]);
            // Behind the licence check: the server's core is the one built here, not one Start picks by the licence.
            SetCore(server, limited ? new LimitedServerCore(Core, "LicensedNumberOfHostsExceeded") : (IServerCore)Core);
            hosts = NetCimService.OpenHosts(server, BaseAddress);
        }

        public virtual void Dispose()
        {
            hosts?.Close();
            server.Stop();
            server.Dispose();
            db.Dispose();
        }
    }
}
