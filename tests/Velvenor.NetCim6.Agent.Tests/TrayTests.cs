using Velvenor.NetCim6.Agent.SysTray.Service;
using Xunit;

namespace Velvenor.NetCim6.Agent.Tests
{
    /// <summary>
    /// The tray app's (004) client of the agent's local endpoint, through which its popup reads the agent's config.
    /// The app's views and view-models need WPF, which Mono lacks.
    /// </summary>
    [Trait("Category", "Database")]
    public sealed class TrayTests : AgentTest
    {
        [Fact]
        public void TheTrayClient_GetsTheRegistrysConfig_FromTheRunningAgent()
        {
            Config(("HostGroupName", "Lab"), ("SequenceName", "Win10 Lab"), ("VirtualOSName", "Windows 10"), ("VirtualOSVersion", 3), ("VirtualOSBoot", 1), ("LocalRapidRecoveryEnabled", 1));
            StartAgent();
            var config = new NetCimAgentClient().GetNetCimConfig();
            Assert.Equal(("Lab", "Win10 Lab", "Windows 10", 3, true, true), (config.HostGroupName, config.SequenceName, config.VirtualOSName, config.VirtualOSVersion, config.VirtualOSBoot, config.LocalRapidRecoveryEnabled));
        }

        [Fact]
        public void TheTrayClient_GetsNoConfig_WhenTheAgentIsNotRunning()
        {
            Assert.Null(new NetCimAgentClient().GetNetCimConfig());
        }
    }
}
