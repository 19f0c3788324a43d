// Stand-in for the WiX Burn engine: the bundle executable that hosts a managed bootstrapper
// application, which can't be had here (Burn is a native Windows program). It plays the part of
// Burn and its managed host for one run: it loads the bootstrapper application named by
// BootstrapperCore.config in its own AppDomain, hands it the command line, answers its engine
// calls (variables, Detect, Plan, Apply, Quit, Log) and raises its callbacks in Burn's order on its
// own thread. The packages are those of BootstrapperApplicationData.xml beside the application;
// which of them this machine holds is a registration file of "package id, version" lines, which
// Detect reads and Apply writes. Nothing is really installed.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Burn
{
    /// <summary>One run of a bundle, as the caller (Burn's command line, a test) sees it.</summary>
    public sealed class BurnEngine
    {
        readonly string applicationFolder;
        readonly string registrationFile;

        /// <param name="applicationFolder">Where Burn unpacked the bootstrapper application: its
        /// assembly, BootstrapperCore.dll and .config, and BootstrapperApplicationData.xml.</param>
        /// <param name="registrationFile">The packages this machine holds.</param>
        /// <param name="bundleVersion">The bundle's version (WixBundleVersion).</param>
        public BurnEngine(string applicationFolder, string registrationFile, Version bundleVersion)
        {
            this.applicationFolder = applicationFolder;
            this.registrationFile = registrationFile;
            var bundle = XDocument.Load(Path.Combine(applicationFolder, "BootstrapperApplicationData.xml")).Descendants(ApplicationEngine.ManifestNamespace + "WixBundleProperties").Single();

            Variables["WixBundleTag"] = string.Empty;
            Variables["WixBundleVersion"] = bundleVersion.ToString();
            Variables["WixBundleName"] = (string)bundle.Attribute("DisplayName");
            Variables[(string)bundle.Attribute("LogPathVariable")] = Path.Combine(Path.GetTempPath(), string.Format("{0}_{1:yyyyMMddHHmmss}.log", Variables["WixBundleName"], DateTime.Now));
        }

        /// <summary>The engine's variables: those Burn sets and those the application sets.</summary>
        public IDictionary<string, string> Variables { get; private set; } = new Dictionary<string, string>();

        /// <summary>The action each package got at the last Plan.</summary>
        public IDictionary<string, ActionState> PlannedActions { get; private set; } = new Dictionary<string, ActionState>();

        /// <summary>The package ids executed by Apply, in order.</summary>
        public IList<string> ExecutedPackages { get; private set; } = new List<string>();

        public IList<string> LogLines { get; private set; } = new List<string>();

        /// <summary>The exit code the application quit with.</summary>
        public int ExitCode { get; private set; }

        /// <summary>
        /// Runs the bundle with Burn's command line: -q, -quiet, -s or -silent for no UI, -passive,
        /// -uninstall, -repair, -modify, -help and -log &lt;file&gt; are Burn's; everything else is
        /// handed to the application. Returns once the application quit.
        /// </summary>
        public int Run(params string[] args)
        {
            var action = LaunchAction.Install;
            var display = Display.Full;
            var applicationArgs = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i].TrimStart('-', '/').ToLowerInvariant())
                {
                    case "q": case "quiet": case "s": case "silent": display = Display.None; break;
                    case "passive": display = Display.Passive; break;
                    case "uninstall": action = LaunchAction.Uninstall; break;
                    case "repair": action = LaunchAction.Repair; break;
                    case "modify": action = LaunchAction.Modify; break;
                    case "help": case "?": action = LaunchAction.Help; break;
                    case "l": case "log": Variables["WixBundleLog"] = args[++i]; break;
                    default: applicationArgs.Add(args[i].Contains(" ") ? "\"" + args[i] + "\"" : args[i]); break;
                }
            }

            // Like Burn's managed host, the application runs in an AppDomain of its own, configured
            // by BootstrapperCore.config; the engine it talks to lives there too.
            var domain = AppDomain.CreateDomain("BootstrapperApplication", null, new AppDomainSetup
            {
                ApplicationBase = applicationFolder,
                ConfigurationFile = Path.Combine(applicationFolder, "BootstrapperCore.config")
            });
            try
            {
                var engine = (ApplicationEngine)domain.CreateInstanceFromAndUnwrap(typeof(ApplicationEngine).Assembly.Location, typeof(ApplicationEngine).FullName);
                var result = engine.Run(applicationFolder, registrationFile, new Dictionary<string, string>(Variables), action, display, string.Join(" ", applicationArgs));
                Variables = result.Variables;
                PlannedActions = result.PlannedActions;
                ExecutedPackages = result.ExecutedPackages;
                LogLines = result.LogLines;
                ExitCode = result.ExitCode;
            }
            finally
            {
                // Burn's process ends here, and with it the application's threads.
                AppDomain.Unload(domain);
            }
            return ExitCode;
        }
    }

    /// <summary>What a run leaves.</summary>
    [Serializable]
    public sealed class RunResult
    {
        public Dictionary<string, string> Variables;
        public Dictionary<string, ActionState> PlannedActions;
        public List<string> ExecutedPackages;
        public List<string> LogLines;
        public int ExitCode;
    }

    /// <summary>
    /// The engine as the application sees it, in the application's AppDomain. The application's
    /// calls are queued and run on Burn's engine thread (the one that called Run), which raises
    /// the callbacks, until the application quits.
    /// </summary>
    public sealed class ApplicationEngine : MarshalByRefObject, IBootstrapperEngine
    {
        const int S_OK = 0;
        const int E_NOTFOUND = unchecked((int)0x80070490);
        const int E_MOREDATA = unchecked((int)0x800700EA);
        internal static readonly XNamespace ManifestNamespace = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData";

        readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        readonly Dictionary<string, PackageState> detected = new Dictionary<string, PackageState>();
        readonly RunResult result = new RunResult { PlannedActions = new Dictionary<string, ActionState>(), ExecutedPackages = new List<string>(), LogLines = new List<string>() };
        string registrationFile;
        List<XElement> packages;
        IBootstrapperApplication application;
        bool quit;

        Dictionary<string, string> Variables => result.Variables;

        public RunResult Run(string applicationFolder, string registrationFile, Dictionary<string, string> variables, LaunchAction action, Display display, string commandLine)
        {
            this.registrationFile = registrationFile;
            result.Variables = variables;
            packages = XDocument.Load(Path.Combine(applicationFolder, "BootstrapperApplicationData.xml")).Descendants(ManifestNamespace + "WixPackageProperties").ToList();

            object command = new Command();
            SetField(command, "action", action);
            SetField(command, "display", display);
            SetField(command, "wzCommandLine", commandLine);
            SetField(command, "restart", Restart.Prompt);
            var typedCommand = (Command)command;
            application = new BootstrapperApplicationFactory().Create(this, ref typedCommand);
            application.OnStartup();

            while (!quit)
            {
                work.Take()();
            }
            application.OnShutdown();
            return result;
        }

        static void SetField(object command, string name, object value)
        {
            typeof(Command).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(command, value);
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        IDictionary<string, string> Registrations()
        {
            return File.Exists(registrationFile)
                ? File.ReadAllLines(registrationFile).Select(x => x.Split(',')).ToDictionary(x => x[0], x => x[1])
                : new Dictionary<string, string>();
        }

        void RunDetect()
        {
            var registrations = Registrations();
            Log(LogLevel.Standard, string.Format("Detect begin, {0} packages", packages.Count));
            application.OnDetectBegin(registrations.Count > 0, packages.Count);
            foreach (var package in packages)
            {
                var id = (string)package.Attribute("Package");
                application.OnDetectPackageBegin(id);
                string registered;
                var state = PackageState.Absent;
                if (registrations.TryGetValue(id, out registered))
                {
                    var version = Version.Parse((string)package.Attribute("Version"));
                    var registeredVersion = Version.Parse(registered);
                    if (registeredVersion == version)
                        state = PackageState.Present;
                    else if (registeredVersion > version)
                        state = PackageState.Obsolete;
                    else if ((string)package.Attribute("PackageType") == "Msi")
                        application.OnDetectRelatedMsiPackage(id, (string)package.Attribute("ProductCode"), true, VersionToLong(registeredVersion), RelatedOperation.MajorUpgrade);
                }
                detected[id] = state;
                application.OnDetectPackageComplete(id, S_OK, state);
            }
            application.OnDetectComplete(S_OK);
        }

        void RunPlan(LaunchAction action)
        {
            result.PlannedActions.Clear();
            application.OnPlanBegin(packages.Count);
            foreach (var package in packages)
            {
                var id = (string)package.Attribute("Package");
                var state = detected.ContainsKey(id) ? detected[id] : PackageState.Absent;
                var present = state == PackageState.Present;
                var condition = (string)package.Attribute("InstallCondition");
                var installable = string.IsNullOrEmpty(condition) || EvaluateCondition(condition);
                var permanent = (string)package.Attribute("Permanent") == "yes";

                // What Burn asks for by default, which the application may change.
                var request = RequestState.None;
                switch (action)
                {
                    case LaunchAction.Install: request = installable ? RequestState.Present : RequestState.Absent; break;
                    case LaunchAction.Modify: request = present ? RequestState.Present : RequestState.Absent; break;
                    case LaunchAction.Repair: request = present ? RequestState.Repair : RequestState.Present; break;
                    case LaunchAction.Uninstall: request = RequestState.Absent; break;
                }
                application.OnPlanPackageBegin(id, ref request);

                var execute = ActionState.None;
                if ((request == RequestState.Present || request == RequestState.Repair) && !present)
                    execute = ActionState.Install;
                else if (request == RequestState.Repair)
                    execute = ActionState.Repair;
                else if ((request == RequestState.Absent || request == RequestState.ForceAbsent) && present && !permanent)
                    execute = ActionState.Uninstall;
                var rollback = execute == ActionState.Install ? ActionState.Uninstall : execute == ActionState.Uninstall ? ActionState.Install : ActionState.None;

                result.PlannedActions[id] = execute;
                application.OnPlanPackageComplete(id, S_OK, state, request, execute, rollback);
            }
            application.OnPlanComplete(S_OK);
        }

        void RunApply()
        {
            // Apply here goes straight to execution; Burn also raises cache and progress
            // callbacks, which this stub never raises.
            application.OnApplyBegin();
            var registrations = Registrations();
            var executing = result.PlannedActions.Where(x => x.Value != ActionState.None).ToList();
            application.OnExecuteBegin(executing.Count);
            foreach (var planned in executing)
            {
                application.OnExecutePackageBegin(planned.Key, true);
                var package = packages.Single(x => (string)x.Attribute("Package") == planned.Key);
                if (planned.Value == ActionState.Uninstall)
                    registrations.Remove(planned.Key);
                else
                    registrations[planned.Key] = (string)package.Attribute("Version");
                result.ExecutedPackages.Add(planned.Key);
                Log(LogLevel.Standard, string.Format("Applied execute package: {0}, action: {1}", planned.Key, planned.Value));
                application.OnExecutePackageComplete(planned.Key, S_OK, ApplyRestart.None, 0);
            }
            File.WriteAllLines(registrationFile, registrations.Select(x => x.Key + "," + x.Value));
            application.OnExecuteComplete(S_OK);
            application.OnApplyComplete(S_OK, ApplyRestart.None);
        }

        static long VersionToLong(Version version)
        {
            return ((long)version.Major << 48) | ((long)version.Minor << 32) | ((long)Math.Max(version.Build, 0) << 16) | (long)Math.Max(version.Revision, 0);
        }

        public void Detect(IntPtr hwndParent)
        {
            work.Add(RunDetect);
        }

        public void Plan(LaunchAction action)
        {
            work.Add(() => RunPlan(action));
        }

        public void Apply(IntPtr hwndParent)
        {
            work.Add(RunApply);
        }

        public void Quit(int exitCode)
        {
            work.Add(() => { result.ExitCode = exitCode; quit = true; });
        }

        public void Log(LogLevel level, string message)
        {
            lock (result.LogLines)
            {
                result.LogLines.Add(message);
                File.AppendAllText(Variables["WixBundleLog"], message + Environment.NewLine);
            }
        }

        public int GetVariableString(string name, IntPtr value, ref int length)
        {
            string text;
            if (!Variables.TryGetValue(name, out text))
                return E_NOTFOUND;
            if (value == IntPtr.Zero || length <= text.Length)
            {
                length = text.Length + 1;
                return E_MOREDATA;
            }
            Marshal.Copy((text + "\0").ToCharArray(), 0, value, text.Length + 1);
            length = text.Length;
            return S_OK;
        }

        public void SetVariableString(string name, IntPtr value)
        {
            if (value == IntPtr.Zero)
                Variables.Remove(name);
            else
                Variables[name] = Marshal.PtrToStringUni(value);
        }

        public int GetVariableNumeric(string name, out long value)
        {
            string text;
            value = 0;
            return Variables.TryGetValue(name, out text) && long.TryParse(text, out value) ? S_OK : E_NOTFOUND;
        }

        public void SetVariableNumeric(string name, long value)
        {
            Variables[name] = value.ToString();
        }

        public int GetVariableVersion(string name, out long value)
        {
            value = 0;
            string text;
            Version version;
            if (!Variables.TryGetValue(name, out text) || !Version.TryParse(text, out version))
                return E_NOTFOUND;
            value = VersionToLong(version);
            return S_OK;
        }

        public void SetVariableVersion(string name, long value)
        {
            Variables[name] = string.Format("{0}.{1}.{2}.{3}", value >> 48, (value >> 32) & 0xffff, (value >> 16) & 0xffff, value & 0xffff);
        }

        /// <summary>Replaces each [Name] with the variable's value (empty when unset).</summary>
        public int FormatString(string format, StringBuilder result, ref int length)
        {
            // Only plain [Name] is replaced here; Burn also understands escaped brackets written
            // as [\[] and [\]].
            var text = Regex.Replace(format, @"\[(\w+)\]", x => Variables.ContainsKey(x.Groups[1].Value) ? Variables[x.Groups[1].Value] : string.Empty);
            if (length <= text.Length)
            {
                length = text.Length + 1;
                return E_MOREDATA;
            }
            result.Clear().Append(text);
            length = text.Length;
            return S_OK;
        }

        public int EscapeString(string text, StringBuilder result, ref int length)
        {
            // Throws in this stub; Burn escapes the text's square brackets so that FormatString
            // leaves them as they are.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Conditions of the form Name or NOT Name: true when the variable is set and not "0".
        /// </summary>
        public void EvaluateCondition(string condition, out bool result)
        {
            result = EvaluateCondition(condition);
        }

        bool EvaluateCondition(string condition)
        {
            // Only Name and NOT Name are understood here and anything else throws; Burn also takes
            // comparisons, AND, OR and parentheses.
            var match = Regex.Match(condition.Trim(), @"^(NOT\s+)?(\w+)$");
            if (!match.Success)
                throw new NotSupportedException("Condition not supported by the Burn stand-in: " + condition);
            string value;
            var set = Variables.TryGetValue(match.Groups[2].Value, out value) && !string.IsNullOrEmpty(value) && value != "0";
            return match.Groups[1].Success ? !set : set;
        }

        public void GetPackageCount(out int count)
        {
            count = packages.Count;
        }

        /// <summary>
        /// Does nothing here, unlike Burn, which closes the bundle's splash screen.
        /// </summary>
        public void CloseSplashScreen()
        {
        }

        public int Elevate(IntPtr hwndParent)
        {
            // Returns success without starting anything, unlike Burn, which launches its elevated
            // companion process.
            return S_OK;
        }

        public void SendEmbeddedError(int errorCode, string message, int uiHint, out int result)
        {
            throw new NotSupportedException();
        }

        public void SendEmbeddedProgress(int progressPercentage, int overallPercentage, out int result)
        {
            throw new NotSupportedException();
        }

        public void SetUpdate(string localSource, string downloadSource, long size, UpdateHashType hashType, byte[] hash, int hashSize)
        {
            throw new NotSupportedException();
        }

        public void SetLocalSource(string packageOrContainerId, string payloadId, string path)
        {
            throw new NotSupportedException();
        }

        public void SetDownloadSource(string packageOrContainerId, string payloadId, string url, string user, string password)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Throws in this stub, as do the embedded, update and source calls above, all of which
        /// Burn carries out.
        /// </summary>
        public void LaunchApprovedExe(IntPtr hwndParent, string approvedExeForElevationId, string arguments, int waitForInputIdleTimeout)
        {
            throw new NotSupportedException();
        }
    }
}
