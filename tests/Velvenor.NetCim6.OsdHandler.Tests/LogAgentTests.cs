using System;
using System.IO;
using System.Linq;
using System.Threading;
using Velvenor.NetCim6.Common.LogManagement;
using Velvenor.NetCim6.OsdHandler.BufferedLogging;
using Xunit;

namespace Velvenor.NetCim6.OsdHandler.Tests
{
    /// <summary>
    /// The handler's log agent (020) over its log databases, sending to the hosted server as the handler's wiring makes it.
    /// </summary>
    [Trait("Category", "Database")]
    public sealed class LogAgentTests : OsdHandlerRun
    {
        [Fact]
        public void TheLogAgent_SendsTheRowsOfItsSources_DeletesThem_AndDeletesAnEmptyDeletableSource()
        {
            Serve();
            var guid = Guid.NewGuid();
            Host("PC-OSD", HostGroup(), HardwareType(), guid);
            var live = Path.Combine(Root, "OsdHandler.sdf");
            var backup = Path.Combine(Root, "OsdHandler_001.sdf");
            LogDatabase(live, "from the live log");
            LogDatabase(backup, "from an earlier run");
            var agent = Handler().LogAgent;
            agent.AddLogSource(live, new SqlCeLogSource(live, false));
            agent.AddLogSource(backup, new SqlCeLogSource(backup, true));

            agent.Start(guid);
            // An emptied source is deleted on the agent's next pass, one period (10 s) later.
            for (var wait = DateTime.UtcNow.AddSeconds(30); File.Exists(backup) && DateTime.UtcNow < wait;)
                Thread.Sleep(200);
            agent.Stop(10);

            var entries = Core.LogManager.ListLogEntries(new LogEntryFilter { Logger = "OsdHandlerTests" }).Items;
            Assert.Equal(new[] { "from an earlier run", "from the live log" }, entries.Select(x => x.Message).OrderBy(x => x));
            Assert.All(entries, x => Assert.Equal("PC-OSD", x.SystemName));
            Assert.Equal(0, LogRows(live));
            Assert.False(File.Exists(backup));
        }
    }
}
