// Stands in for System.Management.Automation (Windows PowerShell's hosting API, which has no runtime for net48 on
// Mono): the members 031 calls. Each invocation hands its script on to real PowerShell, `pwsh` (the dotnet tool
// PowerShell, on PATH or in ~/.dotnet/tools), with the runspace's variables passed in as JSON (Host.ps1), and
// reads back the output objects as PSObjects and the error, warning, verbose and debug records into the streams.
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Management.Automation.Runspaces;

namespace System.Management.Automation
{
    public sealed class PowerShell : IDisposable
    {
        private readonly StringBuilder commands = new StringBuilder();
        private Process process;

        public Runspace Runspace { get; set; }

        public PSDataStreams Streams { get; } = new PSDataStreams();

        public PSInvocationStateInfo InvocationStateInfo { get; private set; } = new PSInvocationStateInfo(PSInvocationState.NotStarted, null);

        public static PowerShell Create() => new PowerShell();

        public PowerShell AddScript(string script)
        {
            // Scripts added one after another run here as successive lines of one script, whereas
            // the real AddScript adds each as a command of one pipeline, the output of one feeding
            // the next.
            commands.AppendLine(script);
            return this;
        }

        public PSDataCollection<PSObject> Invoke() => EndInvoke(BeginInvoke());

        public IAsyncResult BeginInvoke()
        {
            var runspace = Runspace ?? new Runspace();
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pwsh-" + Guid.NewGuid().ToString("N"))).FullName;
            var settings = new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore, Error = (s, e) => e.ErrorContext.Handled = true };
            // Variables reach the script as JSON copies in a new pwsh process for each invocation,
            // so nothing the script changes or defines is seen by the caller or by the next
            // invocation, unlike a real runspace.
            File.WriteAllText(Path.Combine(folder, "variables.json"), JsonConvert.SerializeObject(runspace.Variables, settings));
            File.WriteAllText(Path.Combine(folder, "script.ps1"), commands.ToString());
            using (var host = typeof(PowerShell).Assembly.GetManifestResourceStream("Host.ps1"))
            using (var file = File.Create(Path.Combine(folder, "Host.ps1")))
                host.CopyTo(file);

            var start = new ProcessStartInfo(FindPwsh(), string.Format("-NoLogo -NoProfile -NonInteractive -File \"{0}\" \"{1}\" \"{2}\"",
                Path.Combine(folder, "Host.ps1"), Path.Combine(folder, "variables.json"), Path.Combine(folder, "script.ps1")))
            {
                WorkingDirectory = runspace.Location ?? Environment.CurrentDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            var output = new PSDataCollection<PSObject>();
            InvocationStateInfo = new PSInvocationStateInfo(PSInvocationState.Running, null);
            process = Process.Start(start);
            var errors = process.StandardError.ReadToEndAsync();
            return Task.Run(() =>
            {
                try
                {
                    RuntimeException failure = null;
                    string line;
                    while ((line = process.StandardOutput.ReadLine()) != null)
                    {
                        // What PowerShell writes to the console itself, such as module loading, is not a record.
                        if (line.Length < 2 || line[1] != ' ' || "OEWVDX".IndexOf(line[0]) < 0)
                            continue;
                        var value = JsonConvert.DeserializeObject<JToken>(line.Substring(2), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
                        var text = (value as JValue)?.Value as string;
                        switch (line[0])
                        {
                            // Output that is not a plain value stays a JSON token as BaseObject,
                            // unlike the real PSObject, which wraps the live .NET object and
                            // exposes its properties.
                            case 'O': output.Add(new PSObject(value is JValue plain ? plain.Value : value)); break;
                            case 'E': Streams.Error.Add(new ErrorRecord(new RuntimeException(text))); break;
                            case 'W': Streams.Warning.Add(new WarningRecord(text)); break;
                            case 'V': Streams.Verbose.Add(new VerboseRecord(text)); break;
                            case 'D': Streams.Debug.Add(new DebugRecord(text)); break;
                            case 'X': failure = new RuntimeException(text); break;
                        }
                    }
                    process.WaitForExit();
                    if (failure == null && process.ExitCode != 0)
                        failure = new RuntimeException(errors.Result.Trim());
                    InvocationStateInfo = new PSInvocationStateInfo(failure == null ? PSInvocationState.Completed : PSInvocationState.Failed, failure);
                    return output;
                }
                finally
                {
                    Directory.Delete(folder, true);
                }
            });
        }

        public PSDataCollection<PSObject> EndInvoke(IAsyncResult asyncResult)
        {
            var output = ((Task<PSDataCollection<PSObject>>)asyncResult).Result;
            if (InvocationStateInfo.State == PSInvocationState.Failed)
                throw InvocationStateInfo.Reason;
            return output;
        }

        /// <summary>
        /// Stop kills the pwsh process, so the invocation ends as Failed through the non-zero exit
        /// code, where the real API ends in a Stopped state, which this enum lacks.
        /// </summary>
        public void Stop() => Dispose();

        public void Dispose()
        {
            try
            {
                if (process != null && !process.HasExited)
                    process.Kill();
            }
            catch (InvalidOperationException)
            {
            }
        }

        private static string FindPwsh()
        {
            var folders = (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator)
                .Concat(new[] { Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".dotnet", "tools") });
            return folders.Select(f => Path.Combine(f, "pwsh")).FirstOrDefault(File.Exists) ?? "pwsh";
        }
    }

    public enum PSInvocationState { NotStarted, Running, Completed, Failed }

    public sealed class PSInvocationStateInfo
    {
        internal PSInvocationStateInfo(PSInvocationState state, Exception reason)
        {
            State = state;
            Reason = reason;
        }

        public PSInvocationState State { get; }

        public Exception Reason { get; }
    }

    public sealed class PSDataStreams
    {
        public PSDataCollection<ErrorRecord> Error { get; } = new PSDataCollection<ErrorRecord>();
        public PSDataCollection<WarningRecord> Warning { get; } = new PSDataCollection<WarningRecord>();
        public PSDataCollection<VerboseRecord> Verbose { get; } = new PSDataCollection<VerboseRecord>();
        public PSDataCollection<DebugRecord> Debug { get; } = new PSDataCollection<DebugRecord>();
    }

    /// <summary>A collection that raises DataAdded, with the new item's index, for each item added.</summary>
    public class PSDataCollection<T> : Collection<T>
    {
        public event EventHandler<DataAddedEventArgs> DataAdded;

        protected override void InsertItem(int index, T item)
        {
            lock (this)
                base.InsertItem(index, item);
            DataAdded?.Invoke(this, new DataAddedEventArgs(index));
        }
    }

    public sealed class DataAddedEventArgs : EventArgs
    {
        public DataAddedEventArgs(int index) => Index = index;

        public int Index { get; }
    }

    public class PSObject
    {
        public PSObject(object obj) => BaseObject = obj;

        public object BaseObject { get; }

        public override string ToString() => BaseObject?.ToString();
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message)
        {
        }
    }

    public class ErrorRecord
    {
        public ErrorRecord(Exception exception) => Exception = exception;

        public Exception Exception { get; }
    }

    public class InformationalRecord
    {
        public InformationalRecord(string message) => Message = message;

        public string Message { get; }
    }

    public class WarningRecord : InformationalRecord
    {
        public WarningRecord(string message) : base(message) { }
    }

    public class VerboseRecord : InformationalRecord
    {
        public VerboseRecord(string message) : base(message) { }
    }

    public class DebugRecord : InformationalRecord
    {
        public DebugRecord(string message) : base(message) { }
    }
}
