using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Velvenor.NetCim6.OsdHandler.Configuration;
using Velvenor.NetCim6.OsdHandler.Core;
using Velvenor.NetCim6.OsdHandler.Model;
using Velvenor.NetCim6.OsdHandler.Service;
using Xunit;

namespace Velvenor.NetCim6.OsdHandler.Tests
{
    /// <summary>
    /// The OSD handler app's bridge (032 OsdHandlerService) over a run of the deployment handler (022), as the app's
    /// start joins them. Only what Mono loads: the app's views and its activity types with progress need WPF.
    /// </summary>
    public class HandlerServiceTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "OsdHandlerServiceTests-" + Guid.NewGuid().ToString("N"));

        public HandlerServiceTests()
        {
            Directory.CreateDirectory(Path.Combine(root, "Scripts"));
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        /// <summary>
        /// The app's osdHandler section: the server's address, the handler's account and the scripts' folder.
        /// </summary>
        public static OsdHandlerSection Section(string scripts, int port)
        {
            return new OsdHandlerSection
            {
                Scripts = new ScriptsElement { Path = scripts },
                NetCimServer = new NetCimServerElement
                {
                    Address = new AddressElement { HostName = "127.0.0.1", Port = port },
                    Credential = new CredentialElement { UserName = "osd" }
                }
            };
        }

        [Fact]
        public async Task ARunThatFailsAtItsStartCompletesWithItsErrorSoTheAppEnds()
        {
            var service = new OsdHandlerService();
            service.Init(Section(Path.Combine(root, "Scripts"), 18750), ExecContext.WindowsSetupSuccess);
            var states = new List<State>();
            HandlerRunCompletedEventArgs completed = null;
            service.HandlerStateChanged += (s, e) => states.Add(e.State);
            service.HandlerRunCompleted += (s, e) => completed = e;

            await service.ExecuteAsync();

            Assert.Equal(new[] { State.Initialize, State.Closing, State.Closed }, states.ToArray());
            Assert.Equal(HandlerActivityState.CompletedError, completed.State);
            Assert.Equal("InitializeState failed", completed.Error.Message);
            Assert.False(completed.Shutdown);
        }
    }

    /// <summary>
    /// The bridge over a WinPE run of the handler on the test's machine (OsdHandlerRun), against the hosted server.
    /// </summary>
    [Trait("Category", "Database")]
    public sealed class HostRegistrationBridgeTests : OsdHandlerRun
    {
        [Fact]
        public async Task AnUnknownHost_IsShownTheRegistration_AndWhenItIsClosedWithoutAJobTheRunAsksForShutdown()
        {
            Serve();
            var service = new OsdHandlerService();
            service.Init(HandlerServiceTests.Section(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scripts"), BaseAddress.Port), ExecContext.WinPE);
            HandlerRegisterHostEventArgs registration = null;
            HandlerRunCompletedEventArgs completed = null;
            service.HandlerShowHostRegistrationDialog += (s, e) => registration = e;
            service.HandlerRunCompleted += (s, e) => completed = e;

            Task run = service.ExecuteAsync();
            // The user closes the registration without a job: the state waits for that answer once it has started.
            while (!run.IsCompleted)
            {
                if (registration != null)
                    service.HostRegistrationClosed(false);
                await Task.WhenAny(run, Task.Delay(200));
            }

            await run;
            Assert.Equal((BaseAddress.Host, BaseAddress.Port, new ScriptEnvironment(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scripts")).GetSMBiosGuid()),
                (registration.NetCimServerHostName, registration.NetCimServerPort, registration.SMBiosGuid));
            Assert.Equal(HandlerActivityState.CompletedSuccess, completed.State);
            Assert.True(completed.Shutdown);
        }
    }
}
