/*
 * Starts the agent service in the test process after pointing its environment at a Windows folder
 * and registry of the test's own, then drives the agent's Quartz jobs and checks their effects.
 * The static constructor sets the registry path, PATH and PSModulePath once for the whole
 * AppDomain. Each test's constructor then gives the agent its own SystemRoot, tool log and
 * Agent.sdf, and runs Agent.sql against that database. StartAgent must come before Run, because
 * Run's waiting depends on the JobRuns listener that StartAgent adds to the scheduler named
 * AgentScheduler. Dispose stops the agent before the hosted server and database are torn down.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Quartz;
using Quartz.Impl;
using Velvenor.NetCim6.Agent.Wcf;
using Velvenor.NetCim6.Tests;
using Xunit;

namespace Velvenor.NetCim6.Agent.Tests
{
    /// <summary>
    /// The agent started by its own service start in this process, over a Windows folder, registry and tool log of
    /// the test's own: Mono's HKLM under MONO_REGISTRY_PATH, stubs/WindowsTools first on PATH and stubs/ on
    /// PSModulePath, so the scripts run under pwsh reach only the stand-ins.
    /// </summary>
    public abstract class AgentTest : HostedServer
    {
        protected static readonly string Scripts = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scripts");
        private const string ConfigKey = @"SOFTWARE\Velvenor\netCIM\Config";
        protected readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "agent-test-" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly JobRuns jobRuns = new JobRuns();
        private Service agent;

        static AgentTest()
        {
            // Resolves the stubs folder five parent levels above the test binaries' folder.
            var stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "stubs"));
            // The registry folder is made once per AppDomain, so registry keys outlive a single
            // test, which is why Dispose deletes ConfigKey.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "agent-test-registry-" + Guid.NewGuid().ToString("N"))).FullName);
            Environment.SetEnvironmentVariable("PATH", Path.Combine(stubs, "WindowsTools") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            Environment.SetEnvironmentVariable("PSModulePath", stubs);
        }

        protected AgentTest()
        {
            // Each tool run appends to this per-test log, and Tools reads it back.
            Environment.SetEnvironmentVariable("WINDOWS_TOOLS_LOG", ToolsLog);
            // On Unix, environment variable names are case-sensitive, so both spellings are set
            // for scripts that read either one.
            Environment.SetEnvironmentVariable("SYSTEMROOT", Folder);
            Environment.SetEnvironmentVariable("SystemRoot", Folder);
            Directory.CreateDirectory(Path.Combine(Folder, "netCIM", "Tmp"));
            Directory.CreateDirectory(Path.GetDirectoryName(Sdf));
            // Runs Agent.sql against Agent.sdf, after its folder has been made on the line above.
            Sql(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Agent.sql")));
        }

        protected string ToolsLog => Path.Combine(Folder, "tools.log");

        protected string Sdf => Path.Combine(Folder, "NetCim", "Log", "Agent.sdf");

        /// <summary>
        /// Returns an empty array until some tool has written the log.
        /// </summary>
        protected string[] Tools => File.Exists(ToolsLog) ? File.ReadAllLines(ToolsLog) : new string[0];

        /// <summary>This machine's SMBIOS UUID, else its machine id, as the CIM stand-in gives it.</summary>
        protected static Guid MachineGuid => File.Exists("/sys/class/dmi/id/product_uuid")
            ? Guid.Parse(File.ReadAllText("/sys/class/dmi/id/product_uuid").Trim())
            : Guid.ParseExact(File.ReadAllText("/etc/machine-id").Trim(), "N");

        /// <summary>Seeds the agent's config in HKLM as the OSD's WriteSequenceTags leaves it.</summary>
        protected static void Config(params (string Name, object Value)[] values)
        {
            // CreateSubKey opens the key if it exists, so values of the same name are overwritten.
            // SetValue takes the registry type from the .NET type: int values become DWORDs and
            // strings become strings.
            using (var key = Registry.LocalMachine.CreateSubKey(ConfigKey))
                foreach (var value in values)
                    key.SetValue(value.Name, value.Value);
        }

        protected void StartAgent()
        {
            agent = new Service();
            agent.Start();
            // The listener is added only after OnStart has returned, so jobs that run at start can
            // finish before it is listening; tests wait for those with Eventually rather than Run.
            DirectSchedulerFactory.Instance.GetScheduler("AgentScheduler").Result.ListenerManager.AddJobListener(jobRuns);
        }

        /// <summary>Fires the agent's job now and waits until it has run.</summary>
        protected void Run(string job, Action trigger = null)
        {
            // The waiter is registered before the job is triggered, so a job that finishes at once
            // is still seen. It replaces any earlier waiter for the same job name.
            var done = jobRuns.Next(job);
            if (trigger == null)
                DirectSchedulerFactory.Instance.GetScheduler("AgentScheduler").Result.TriggerJob(new JobKey(job)).Wait();
            else
                trigger();
            // JobWasExecuted also fires when the job threw, so a completed wait means the job ran,
            // not that it succeeded.
            Assert.True(done.Wait(TimeSpan.FromSeconds(60)), job + " did not run");
        }

        /// <summary>Waits until the condition holds (jobs that run at the agent's start, the 10-second log agent).</summary>
        protected static void Eventually(Func<bool> condition, int seconds = 60)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            // Polls every 200 ms; the condition is checked once more after the deadline, so it
            // counts even if it became true at the last moment.
            while (!condition() && DateTime.UtcNow < end)
                Thread.Sleep(200);
            Assert.True(condition());
        }

        /// <summary>A netCIM boot entry in the bcdedit stand-in's store, as the OSD handler creates it.</summary>
        protected string NetCimBootEntry()
        {
            // Takes the single word of bcdedit's output that starts with "{" as the entry's
            // identifier; Single throws if there is none or more than one.
            using (var bcdedit = Process.Start(new ProcessStartInfo("bcdedit", "/create /d netCIM /application osloader") { UseShellExecute = false, RedirectStandardOutput = true }))
                return bcdedit.StandardOutput.ReadToEnd().Split(' ').Single(w => w.StartsWith("{"));
        }

        protected object Sql(string sql, params (string Name, object Value)[] parameters)
        {
            using (var connection = new SqlCeConnection("Data Source=" + Sdf))
            using (var command = new SqlCeCommand(sql, connection))
            {
                connection.Open();
                foreach (var parameter in parameters)
                    command.Parameters.AddWithValue(parameter.Name, parameter.Value);
                // Returns the first column of the first row, or null when the statement yields no
                // rows.
                return command.ExecuteScalar();
            }
        }

        public override void Dispose()
        {
            agent?.Stop();
            // Clears log4net's configuration so the next test's agent configures logging afresh.
            log4net.LogManager.GetRepository().ResetConfiguration();
            // With false, nothing is thrown if the agent never got a config key.
            Registry.LocalMachine.DeleteSubKeyTree(ConfigKey, false);
            // The base class stops the server and deletes its database before the agent's folder
            // is removed.
            base.Dispose();
            Directory.Delete(Folder, true);
        }

        private class Service : AgentService
        {
            public void Start() => OnStart(null);

            /// <summary>
            /// Hides ServiceBase.Stop and calls OnStop directly, with no service control manager
            /// involved.
            /// </summary>
            public new void Stop() => OnStop();
        }

        private class JobRuns : IJobListener
        {
            /// <summary>
            /// Holds one pending completion per job name. Entries are never removed, and a later
            /// Next replaces the earlier one.
            /// </summary>
            private readonly Dictionary<string, TaskCompletionSource<bool>> waiting = new Dictionary<string, TaskCompletionSource<bool>>();

            public string Name => "AgentTest";

            public Task Next(string job)
            {
                // Locked because Quartz calls JobWasExecuted from its worker threads.
                lock (waiting)
                    return (waiting[job] = new TaskCompletionSource<bool>()).Task;
            }

            public Task JobWasExecuted(IJobExecutionContext context, JobExecutionException jobException, CancellationToken cancellationToken = default)
            {
                lock (waiting)
                    if (waiting.TryGetValue(context.JobDetail.Key.Name, out var done))
                        done.TrySetResult(true);
                return Task.CompletedTask;
            }

            public Task JobToBeExecuted(IJobExecutionContext context, CancellationToken cancellationToken = default) => Task.CompletedTask;

            public Task JobExecutionVetoed(IJobExecutionContext context, CancellationToken cancellationToken = default) => Task.CompletedTask;
        }
    }
}
