/*
 * Drives a Burn bootstrapper bundle through detect, plan and apply, either through a window or
 * silently. Run reads the launch action and the command line, may load a configuration file or
 * only show an encrypted string, then builds the manager objects and starts detection. Each
 * phase's Completed handler starts the next phase in silent mode or hands control back to the
 * window, whose PlanningRequested and ApplyRequested events call Plan and Apply. The fields
 * setupAction, exitCode, isSilent and configurationFile are shared by these callbacks, and Exit
 * passes exitCode to Engine.Quit. Configuration values are registered with defaults after
 * detection, overridden from the file when one was given, and copied into the engine's string
 * variables just before planning.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Windows;
using Velvenor.NetCim6.Setup.SetupConfiguration;
using Velvenor.NetCim6.Setup.UI;
using Velvenor.NetCim6.Setup.Util;
using System.IO;

// Burn's managed host creates the bootstrapper application named here.
[assembly: BootstrapperApplication(typeof(Velvenor.NetCim6.Setup.NetCimBA))]

namespace Velvenor.NetCim6.Setup
{
    /// <summary>
    /// Bootstrapper application that Burn's managed host creates. Its Run override is the entry
    /// point, and everything else is reached from events that Run or its callees attach. The
    /// manager fields are only created on the Install, Modify, Repair and Uninstall path when the
    /// command line raised no error, so they stay null on the Help path and on early exits.
    /// </summary>
    public class NetCimBA : BootstrapperApplication
    {
        #region Constants

        /// <summary>
        /// Each constant is the key under which PrepareConfigurationGroups registers a default and
        /// SetConfiguration writes the value into Engine.StringVariables. Renaming a constant's
        /// string therefore changes the engine variable name as well.
        /// </summary>
        internal const string ConfigServerInstallFolder = "ServerInstallFolder";
        internal const string ConfigServerLicenseKey = "ServerLicenseKey";
        internal const string ConfigServerDebugInstall = "ServerDebugInstall";
        internal const string ConfigServerPackageRootDrive = "ServerPackageRootDrive";
        internal const string ConfigServerHostname = "ServerHostname";
        internal const string ConfigServerDBDataSource = "ServerDBDataSource";
        internal const string ConfigServerDBName = "ServerDBName";
        internal const string ConfigServerSvcUserName = "ServerSvcUserName";
        internal const string ConfigServerSvcUserPw = "ServerSvcUserPw";

        internal const string ConfigWebConsoleInstallFolder = "WebConsoleInstallFolder";
        internal const string ConfigWebConsoleNetCimServerHostname = "WebConsoleNetCimServerHostname";
        internal const string ConfigWebConsoleDebugInstall = "WebConsoleDebugInstall";

        internal const string ConfigAgentBinariesInstallFolder = "AgentBinariesInstallFolder";
        internal const string ConfigAgentBinariesNetCimServerHostname = "AgentBinariesNetCimServerHostname";

        internal const string ConfigContentServerInstallFolder = "ContentServerInstallFolder";
        internal const string ConfigContentServerDebugInstall = "ContentServerDebugInstall";
        internal const string ConfigContentServerNetCimServerHostname = "ContentServerNetCimServerHostname";
        internal const string ConfigContentServerPackageRootDrive = "ContentServerPackageRootDrive";
        internal const string ConfigContentServerHostnameInternal = "ContentServerHostnameInternal";
        internal const string ConfigContentServerSvcUserName = "ContentServerSvcUserName";
        internal const string ConfigContentServerSvcUserPw = "ContentServerSvcUserPw";
        internal const string ConfigContentServerMulticastInterfaceIPAddress = "ContentServerMulticastInterfaceIPAddress";
        internal const string ConfigContentServerMulticastCommandPort = "ContentServerMulticastCommandPort";
        internal const string ConfigContentServerMulticastSenderIPAddress = "ContentServerMulticastSenderIPAddress";
        internal const string ConfigContentServerMulticastSenderPort = "ContentServerMulticastSenderPort";
        internal const string ConfigContentServerMulticastSenderRate = "ContentServerMulticastSenderRate";
        internal const string ConfigContentServerNetCimAdminUserName = "ContentServerNetCimAdminUserName";
        internal const string ConfigContentServerNetCimAdminPassword = "ContentServerNetCimAdminPassword";

        internal const string ConfigPXEInstallFolder = "PXEInstallFolder";
        internal const string ConfigPXEDebugInstall = "PXEDebugInstall";
        internal const string ConfigPXEUnknownClientSupport = "PXEUnknownClientSupport";
        internal const string ConfigPXEUseDhcpPort = "PXEUseDhcpPort";
        internal const string ConfigPXENetCimServerHostname = "PXENetCimServerHostname";
        internal const string ConfigPXEContentServerHostname = "PXEContentServerHostname";
        internal const string ConfigPXESvcUserName = "PXESvcUserName";
        internal const string ConfigPXESvcUserPw = "PXESvcUserPw";

        internal const string ConfigBootImageToolInstallFolder = "BootImageToolInstallFolder";
        internal const string ConfigBootImageToolDebugInstall = "BootImageToolDebugInstall";
        internal const string ConfigBootImageToolNetCimServerHostname = "BootImageToolNetCimServerHostname";
        internal const string ConfigBootImageToolOsdHandlerBinFolder = "BootImageToolOsdHandlerBinFolder";

        internal const string ConfigOSDHandlerInstallFolder = "OSDHandlerInstallFolder";
        internal const string ConfigOSDHandlerDebugInstall = "OSDHandlerDebugInstall";

        internal const string ConfigVOSToolInstallFolder = "VOSToolInstallFolder";
        internal const string ConfigVOSToolNetCimServerHostname = "VOSToolNetCimServerHostname";
        internal const string ConfigVOSToolDataFolder = "VOSToolDataFolder";


        #endregion

        #region Fields

        /// <summary>
        /// Created only for Full or Passive display and null when isSilent is true. That is why
        /// every use of it is guarded by a !isSilent check.
        /// </summary>
        private ISetupUIManager setupUIManager;
        /// <summary>
        /// Holds the package groups and the configuration variables. PrepareConfigurationGroups
        /// fills it after detection, ApplyConfigurationFile and the window change it, and
        /// SetConfiguration and Plan read it.
        /// </summary>
        private SetupConfigurationManager setupConfigurationManager;
        private ICommandLineHelper commandLineHelper;
        private ISetupDetectionManager setupDetectionManager;
        private ISetupPlanningManager setupPlanningManager;
        private ISetupApplyManager setupApplyManager;
        /// <summary>
        /// Bundle metadata built from the Engine. It is used to turn the package IDs in engine
        /// events into display names and to supply the product name, version and log path.
        /// </summary>
        private BootstrapperApplicationData bootstrapperApplicationData;
        /// <summary>
        /// True when Display is neither Full nor Passive. Run sets it before Detect, and every
        /// completion handler uses it to decide whether the next phase starts at once or waits for
        /// the window.
        /// </summary>
        private bool isSilent;
        /// <summary>
        /// Starts at 0 and is overwritten by whichever step last reports a result: -1 for
        /// command-line or configuration failures, the engine's code from BAError, detection or
        /// planning failures, and finally the apply result. Exit passes its current value to
        /// Engine.Quit.
        /// </summary>
        private int exitCode;
        /// <summary>
        /// Copied from Command.Action and then changed. DetectionCompleted turns Install into
        /// Modify when something is already installed, and Plan switches between Uninstall and
        /// Modify to match the group actions.
        /// </summary>
        private LaunchAction setupAction;
        /// <summary>
        /// Non-null only when -configfile named an existing file that loaded without an exception.
        /// When it is set, DetectionCompleted applies it instead of calling SetInitialActions.
        /// </summary>
        private NetCimSetupConfiguration configurationFile;

        #endregion

        #region Protected methods

        protected override void Run()
        {
            configurationFile = null;
            setupAction = Command.Action;

            commandLineHelper = new CommandLineHelper(this);

            // Subscribed before any engine phase starts, so errors the engine raises during
            // detect, plan or apply reach BAError.
            Error += BAError;

            if (setupAction == LaunchAction.Help)
            {
                // Help text is only shown when a window may be displayed; any other display mode
                // quits at once. MessageBox.Show blocks, so Exit runs only after the user closes
                // the help box, with exitCode still 0.
                if (Command.Display == Display.Full || Command.Display == Display.Passive)
                {
                    ShowHelp();

                    Exit();
                }
                else
                {
                    Exit();
                }
            } 
            else if (setupAction == LaunchAction.Install || setupAction == LaunchAction.Modify || 
                setupAction == LaunchAction.Repair || setupAction == LaunchAction.Uninstall)
            {
                // Install, Modify, Repair and Uninstall share this path. Any other launch action
                // falls to the final else, which sets exitCode to -1 and quits.
                var errorOccurred = false;
                var args = commandLineHelper.GetConfigurationVariables();
                // configfile and encryptstring are read from the same dictionary. If both are
                // given, only configfile is handled, because the encryptstring check is an
                // else-if.
                if (args.ContainsKey("configfile"))
                {
                    string configFilePath = args["configfile"];
                    // A missing file is reported only through the engine log. errorOccurred stops
                    // the managers from being created, so the run quits with -1.
                    if (!File.Exists(configFilePath))
                    {
                        errorOccurred = true;
                        exitCode = -1;
                        Engine.Log(LogLevel.Error, "Configuration file not found.");
                    }
                    else
                    {
                        try
                        {
                            // An exception of any kind from loading is caught, logged with its
                            // message, and turned into exit code -1.
                            configurationFile = NetCimSetupConfigurationManager.LoadConfiguration(configFilePath);                            
                        }
                        catch (Exception ex)
                        {
                            errorOccurred = true;
                            exitCode = -1;
                            Engine.Log(LogLevel.Error, String.Format("Failed to read configuration file. {0}", ex.Message));
                        }
                    }
                }
                else if (args.ContainsKey("encryptstring"))
                {
                    // Setting errorOccurred makes this branch end in Exit after the string is
                    // shown, without creating managers or starting detection. exitCode is left as
                    // it was.
                    errorOccurred = true;
                    var stringToConvert = args["encryptstring"];
                    using (var secureString = new System.Security.SecureString())
                    {
                        // Copies the argument one character at a time into the SecureString, the
                        // form that CryptoHelper.EncryptSecureString takes.
                        stringToConvert.ToCharArray().ToList().ForEach(x => secureString.AppendChar(x));
                        // The using blocks dispose both SecureStrings once the encrypted text has
                        // been turned into a normal string and displayed. This branch never checks
                        // the display mode, so the message box is shown in every mode.
                        using (var encryptedString = CryptoHelper.EncryptSecureString(secureString))
                        {
                            ShowEncryptedString(CryptoHelper.ConvertSecureStringToString(encryptedString));
                        }
                    }
                }

                if (!errorOccurred)
                {
                    // All four managers share this one BootstrapperApplicationData instance and
                    // this application object.
                    bootstrapperApplicationData = new BootstrapperApplicationData(Engine);
                    setupConfigurationManager = new SetupConfigurationManager(this, bootstrapperApplicationData);
                    setupDetectionManager = new SetupDetectionManager(this, bootstrapperApplicationData);
                    setupPlanningManager = new SetupPlanningManager(this, bootstrapperApplicationData);
                    setupApplyManager = new SetupApplyManager(this, bootstrapperApplicationData);

                    if (Command.Display == Display.Full || Command.Display == Display.Passive)
                    {
                        // The handlers are attached before ShowUI, so no planning, apply or close
                        // request from the window comes before its handler is in place.
                        setupUIManager = CreateSetupUIManager();
                        setupUIManager.UIClosed += new EventHandler(UIClosed);
                        setupUIManager.PlanningRequested += new EventHandler(UIPlanningRequested);
                        setupUIManager.ApplyRequested += new EventHandler(UIApplyRequested);
                        setupUIManager.ShowUI();
                    }
                    else
                    {
                        isSilent = true;
                    }

                    // Detection starts in both modes. DetectionCompleted decides what happens
                    // next.
                    Detect();
                }
                else
                {
                    Exit();
                }
            }
            else
            {
                exitCode = -1;
                Exit();
            }

            // Every path reaches this point, including those that have already called Exit.
            // Dispatcher.Run runs the WPF message loop for this thread, which the window needs,
            // and it does not return until that dispatcher is shut down.
            Dispatcher.Run();
        }

        /// <summary>
        /// Window-triggered counterpart of the automatic Apply call that PlanningCompleted makes in
        /// silent mode.
        /// </summary>
        private void UIApplyRequested(object sender, EventArgs e)
        {
            Apply();
        }

        /// <summary>
        /// Window-triggered counterpart of the Plan call that DetectionCompleted makes in silent
        /// mode. PlanningCompleted detaches itself, so each call leaves exactly one completion
        /// handler attached.
        /// </summary>
        private void UIPlanningRequested(object sender, EventArgs e)
        {
            Plan();
        }

        /// <summary>
        /// Closing the window is how a window run quits after apply has completed or after a
        /// detection or planning failure. Those paths only update the window or show a dialog, and
        /// none of them calls Exit.
        /// </summary>
        private void UIClosed(object sender, EventArgs e)
        {
            Exit();
        }

        /// <summary>
        /// Writes every configuration variable into Engine.StringVariables under the same key,
        /// taking the inner Value of each entry. It runs at the start of every Plan, so values
        /// changed in the window or taken from the configuration file reach the engine before
        /// planning.
        /// </summary>
        private void SetConfiguration()
        {
            foreach (var configKeyValuePair in setupConfigurationManager.ConfigurationVariables)
            {
                Engine.StringVariables[configKeyValuePair.Key] = configKeyValuePair.Value.Value;
            }
        }

        /// <summary>
        /// Registers four component groups and every configuration variable with its default.
        /// ApplyConfigurationFile looks up the group IDs Server, ContentServer, BootImageManagement
        /// and VirtualOSManagement with First(), so renaming an ID here makes that lookup throw.
        /// </summary>
        private void PrepareConfigurationGroups()
        {
            List<PackageConfigurationItemGroup> configurationGroups = new List<PackageConfigurationItemGroup>();
            //
            // Server items
            //
            List<PackageConfigurationItem> serverGroupConfigurationItems = new List<PackageConfigurationItem>()
            {
                new PackageConfigurationItem("NetCimServer"),
                new PackageConfigurationItem("NetCimWebConsole"),
                new PackageConfigurationItem("NetCimAgentBinaries")
            };
            // The first argument is the ID that other methods look up. The second is the title
            // text, and the list holds the items that belong to the group.
            var serverConfigGroup = new PackageConfigurationItemGroup("Server", "netCIM Server", serverGroupConfigurationItems);
            configurationGroups.Add(serverConfigGroup);
            //
            // ContentServer items
            //
            List<PackageConfigurationItem> contentServerGroupConfigurationItems = new List<PackageConfigurationItem>()
            {
                new PackageConfigurationItem("NetCimContentServer"),
                new PackageConfigurationItem("NetCimPxe")
            };
            var contentServerConfigGroup = new PackageConfigurationItemGroup("ContentServer", "netCIM Content Server", contentServerGroupConfigurationItems);
            configurationGroups.Add(contentServerConfigGroup);
            //
            // BootImageManagament items
            //
            List<PackageConfigurationItem> bootImageManagementGroupConfigurationItems = new List<PackageConfigurationItem>()
            {
                new PackageConfigurationItem("NetCimBootImageTool"),
                new PackageConfigurationItem("NetCimOsdHandlerBinaries")
            };
            var bootImageManagementConfigGroup = new PackageConfigurationItemGroup("BootImageManagement", "netCIM Boot Image Management", bootImageManagementGroupConfigurationItems);
            configurationGroups.Add(bootImageManagementConfigGroup);
            //
            // VirtualOSManagement items
            //
            List<PackageConfigurationItem> virtualOSManagementGroupConfigurationItems = new List<PackageConfigurationItem>()
            {
                new PackageConfigurationItem("NetCimVirtualOSTool")
            };
            var virtualOSManagementConfigGroup = new PackageConfigurationItemGroup("VirtualOSManagement", "netCIM vOS Management", virtualOSManagementGroupConfigurationItems);
            configurationGroups.Add(virtualOSManagementConfigGroup);
            
            //
            // Add all groups
            //
            setupConfigurationManager.SetPackageConfigurationItemGroups(configurationGroups);

            //
            // Prepare configuration variables
            //

            string defaultInstallationRootFolder = Path.Combine(System.Environment.ExpandEnvironmentVariables("%ProgramW6432%"), @"Velvenor\netCIM");

            //
            // Add configuration variables for drives
            //
            var availableDrives = new List<string>();
            // Only drives whose DriveType is Fixed are offered, so removable, network and optical
            // drives are left out of the root-drive defaults.
            var fixedDrives = DriveInfo.GetDrives().Where(x => x.DriveType == DriveType.Fixed);
            // Keeps only the drive letter and colon. For example, "D:\" becomes "D:". Under Mono
            // the drive is C:, which MONO_IOMAP maps to the root.
            fixedDrives.ToList().ForEach(x => availableDrives.Add(Type.GetType("Mono.Runtime") != null ? "C:" : x.Name.Substring(0, 2)));

            // The local host name is the default for the server hostname, the content server's
            // internal hostname and the PXE content server hostname.
            string localHostMachine = NetworkInfoHelper.GetHostName();
            // Takes the first address from the helper, or null when the helper returns none.
            // Below, a null becomes an empty string for the multicast interface default.
            IPAddress defaultMulticastInterfaceIp = NetworkInfoHelper.GetIPAddresses().FirstOrDefault();
            // Fixed default multicast sender address, given as four bytes and stored below as its
            // dotted string form.
            IPAddress defaultContentServerMulticastSenderAddress = new IPAddress(new byte[] { 239, 192, 2, 3 });

            // The bundle's display name, version and log path are copied onto the configuration
            // manager.
            setupConfigurationManager.ProductName = bootstrapperApplicationData.Bundle.DisplayName;
            setupConfigurationManager.ProductVersion = bootstrapperApplicationData.Bundle.Version;
            setupConfigurationManager.LogFilePath = bootstrapperApplicationData.Bundle.LogFilePath;

            //
            // Server items
            //
            setupConfigurationManager.AddConfigurationVariable(ConfigServerInstallFolder, System.IO.Path.Combine(defaultInstallationRootFolder, "Server"));
            // The license key and the service account start as null. ApplyConfigurationFile
            // replaces them only when the Server group is Present, and replaces the password only
            // when the file contains one.
            setupConfigurationManager.AddConfigurationVariable(ConfigServerLicenseKey, null);
            // Debug flags are stored as the strings "1" or "0", the same form that
            // ApplyConfigurationFile writes.
            setupConfigurationManager.AddConfigurationVariable(ConfigServerDebugInstall, "0");
            setupConfigurationManager.AddConfigurationVariable(ConfigServerHostname, localHostMachine);
            // availableDrives.First() throws InvalidOperationException when no fixed drive was
            // found, so at least one fixed drive is required. Under Mono every entry is "C:", so
            // this default is always "C:" there.
            setupConfigurationManager.AddConfigurationVariable(ConfigServerPackageRootDrive, availableDrives.First());
            setupConfigurationManager.AddConfigurationVariable(ConfigServerSvcUserName, null);
            setupConfigurationManager.AddConfigurationVariable(ConfigServerSvcUserPw, null);
            setupConfigurationManager.AddConfigurationVariable(ConfigServerDBDataSource, ".");
            setupConfigurationManager.AddConfigurationVariable(ConfigServerDBName, "NetCim");

            //
            // WebConsole items
            //
            setupConfigurationManager.AddConfigurationVariable(ConfigWebConsoleInstallFolder, System.IO.Path.Combine(defaultInstallationRootFolder, "WebConsole"));
            // Dependent components start with a null server hostname. When their group is Present,
            // ApplyConfigurationFile sets each one to the single NetCimServerHostName from the
            // file's general section.
            setupConfigurationManager.AddConfigurationVariable(ConfigWebConsoleNetCimServerHostname, null);
            setupConfigurationManager.AddConfigurationVariable(ConfigWebConsoleDebugInstall, "0");

            //
            // Agent Binaries items
            //
            setupConfigurationManager.AddConfigurationVariable(ConfigAgentBinariesInstallFolder, System.IO.Path.Combine(defaultInstallationRootFolder, "AgentBinaries"));
            setupConfigurationManager.AddConfigurationVariable(ConfigAgentBinariesNetCimServerHostname, null);

            //
            // ContentServer items
            //
            setupConfigurationManager.AddConfigurationVariable(ConfigContentServerInstallFolder, System.IO.Path.Combine(defaultInstallationRootFolder, "ContentServer"));
            setupConfigurationManager.AddConfigurationVariable(ConfigContentServerDebugInstall, "0");
            setupConfigurationManager.AddConfigurationVariable(ConfigContentServerNetCimServerHostname, null);
            setupConfigurationManager.AddConfigurationVariable(ConfigContentServerPackageRootDrive, availableDrives.First());
            setupConfigurationManager.AddConfigurationVariable(ConfigContentServerHostnameInternal, localHostMachine);
            setupConfigurationManager.AddConfigurationVariable(ConfigContentServerSvcUserName, null);
            setupConfigurationManager.AddConfigurationVariable(ConfigContentServerSvcUserPw, null);
            // An empty string, not null, is stored when GetIPAddresses returned no address.
            setupConfigurationManager.AddConfigurationVariable(ConfigContentServerMulticastInterfaceIPAddress, defaultMulticastInterfaceIp != null ? defaultMulticastInterfaceIp.ToString() : string.Empty);
            // Ports and the send rate are stored as strings. ApplyConfigurationFile writes the
            // file's numbers through ToString, so both sources give decimal text.
            setupConfigurationManager.AddConfigurationVariable(ConfigContentServerMulticastCommandPort, "5555");
            setupConfigurationManager.AddConfigurationVariable(ConfigContentServerMulticastSenderIPAddress, defaultContentServerMulticastSenderAddress.ToString());
            setupConfigurationManager.AddConfigurationVariable(ConfigContentServerMulticastSenderPort, "5556");
            setupConfigurationManager.AddConfigurationVariable(ConfigContentServerMulticastSenderRate, "102400");
            // Admin credentials default to empty strings, unlike the service-account defaults,
            // which are null.
            setupConfigurationManager.AddConfigurationVariable(ConfigContentServerNetCimAdminUserName, "");
            setupConfigurationManager.AddConfigurationVariable(ConfigContentServerNetCimAdminPassword, "");


            // 
            // PXE items
            //
            setupConfigurationManager.AddConfigurationVariable(ConfigPXEInstallFolder, System.IO.Path.Combine(defaultInstallationRootFolder, "PXEServer"));
            setupConfigurationManager.AddConfigurationVariable(ConfigPXEDebugInstall, "0");
            // Both PXE flags default to "1". The configuration file can set either one to "0".
            setupConfigurationManager.AddConfigurationVariable(ConfigPXEUnknownClientSupport, "1");
            setupConfigurationManager.AddConfigurationVariable(ConfigPXEUseDhcpPort, "1");
            setupConfigurationManager.AddConfigurationVariable(ConfigPXENetCimServerHostname, null);
            setupConfigurationManager.AddConfigurationVariable(ConfigPXEContentServerHostname, localHostMachine);
            setupConfigurationManager.AddConfigurationVariable(ConfigPXESvcUserName, null);
            setupConfigurationManager.AddConfigurationVariable(ConfigPXESvcUserPw, null);

            // 
            // BootImageTool items
            //
            setupConfigurationManager.AddConfigurationVariable(ConfigBootImageToolInstallFolder, System.IO.Path.Combine(defaultInstallationRootFolder, "BootImageTool"));
            setupConfigurationManager.AddConfigurationVariable(ConfigBootImageToolDebugInstall, "0");
            setupConfigurationManager.AddConfigurationVariable(ConfigBootImageToolNetCimServerHostname, null);
            // The boot image tool's OSD handler folder and the OSD handler's own install folder
            // start at the same path. ApplyConfigurationFile also sets both from one value in the
            // file.
            setupConfigurationManager.AddConfigurationVariable(ConfigBootImageToolOsdHandlerBinFolder, System.IO.Path.Combine(defaultInstallationRootFolder, "OSDHandlerBinaries"));

            //
            // OSDHandlerBinaries items
            //
            setupConfigurationManager.AddConfigurationVariable(ConfigOSDHandlerInstallFolder, System.IO.Path.Combine(defaultInstallationRootFolder, "OSDHandlerBinaries"));
            setupConfigurationManager.AddConfigurationVariable(ConfigOSDHandlerDebugInstall, "0");

            //
            // vOSTool items
            //
            setupConfigurationManager.AddConfigurationVariable(ConfigVOSToolInstallFolder, System.IO.Path.Combine(defaultInstallationRootFolder, "vOSTool"));
            setupConfigurationManager.AddConfigurationVariable(ConfigVOSToolNetCimServerHostname, null);
            // The vOS tool data folder goes under the all-users documents folder
            // (Environment.SpecialFolder.CommonDocuments), not under the install root.
            setupConfigurationManager.AddConfigurationVariable(ConfigVOSToolDataFolder, System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "vOSTool"));
        }

        /// <summary>
        /// Records the engine's error code as the exit code. In window mode it also adds a readable
        /// error line. The name is found first from a package with the same ID, then from a related
        /// bundle whose ProductCode, written as a braced GUID ("B" format), matches
        /// case-insensitively, which gives the bundle name plus that bundle's version. Failing
        /// both, the raw ID is used.
        /// </summary>
        private void BAError(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs e)
        {
            exitCode = e.ErrorCode;

            if (!isSilent)
            {
                // SingleOrDefault returns null when nothing matches and throws if two entries
                // match.
                var package = bootstrapperApplicationData.Bundle.Packages.Where(x => x.ID == e.PackageId).SingleOrDefault();
                var relatedBundle = bootstrapperApplicationData.Bundle.RelatedBundles.Where(x => x.ProductCode.ToString("B").Equals(e.PackageId, StringComparison.InvariantCultureIgnoreCase)).SingleOrDefault();
                var packageName = package != null ? package.DisplayName : null;
                if (packageName == null)
                    packageName = relatedBundle != null ? String.Format("{0} {1}", bootstrapperApplicationData.Bundle.DisplayName, relatedBundle.Version.ToString()) : e.PackageId;

                // A null or empty name means the error is not tied to any package, so the message
                // shows the error type instead.
                if (String.IsNullOrEmpty(packageName))
                {
                    setupUIManager.AddSetupMessage(string.Format("Error of type: {0}. Message: {1}", e.ErrorType.ToString(), e.ErrorMessage), true);
                }
                else
                {
                    // The true argument marks the line as an error. ApplyPackageCompleted sets the
                    // same flag when a package finishes with a nonzero code.
                    setupUIManager.AddSetupMessage(string.Format("'{0}' execution error. {1}", packageName, e.ErrorMessage), true);
                }
            }
        }


        /// <summary>
        /// Maps the file's desired state onto a group action. Present and Absent map directly, and
        /// every other value becomes Unknown.
        /// </summary>
        private PackageConfigurationItemAction ConvertDesiredComponentState(DesiredComponentState componentAction)
        {
            switch (componentAction)
            {
                case DesiredComponentState.Present:
                    return PackageConfigurationItemAction.Present;
                case DesiredComponentState.Absent:
                    return PackageConfigurationItemAction.Absent;
                case DesiredComponentState.Unknown:
                    return PackageConfigurationItemAction.Unknown;
                default:
                    return PackageConfigurationItemAction.Unknown;
            }
        }

        /// <summary>
        /// Sets each group's action from the file, then copies a component's settings into the
        /// configuration variables only when its group's action is Present. For Absent or Unknown
        /// groups the defaults from PrepareConfigurationGroups stay. PrepareConfigurationGroups
        /// must already have run. A missing group ID or a null section that is read here throws,
        /// and DetectionCompleted turns that into a configuration error.
        /// </summary>
        private void ApplyConfigurationFile()
        {
            var serverAction = ConvertDesiredComponentState(configurationFile.ComponentConfiguration.NetCimServerComponent.DesiredComponentState);
            var serverConfigGroup = setupConfigurationManager.PackageConfigurationItemGroups.Where(x => x.ID == "Server").First();
            serverConfigGroup.SetAction(serverAction);


            var contentServerAction = ConvertDesiredComponentState(configurationFile.ComponentConfiguration.ContentServerComponentConfiguration.DesiredComponentState);
            var contentServerAGroup = setupConfigurationManager.PackageConfigurationItemGroups.Where(x => x.ID == "ContentServer").First();
            contentServerAGroup.SetAction(contentServerAction);


            var bootImageManagementAction = ConvertDesiredComponentState(configurationFile.ComponentConfiguration.BootImageManagementComponentConfiguration.DesiredComponentState);
            var bootImageManagementAGroup = setupConfigurationManager.PackageConfigurationItemGroups.Where(x => x.ID == "BootImageManagement").First();
            bootImageManagementAGroup.SetAction(bootImageManagementAction);


            var virtualOSManagementAction = ConvertDesiredComponentState(configurationFile.ComponentConfiguration.VirtualOSManagementComponentConfiguration.DesiredComponentState);
            var virtualOSManagementAGroup = setupConfigurationManager.PackageConfigurationItemGroups.Where(x => x.ID == "VirtualOSManagement").First();
            virtualOSManagementAGroup.SetAction(virtualOSManagementAction);


            // One debug flag and one server hostname from the general section go to every selected
            // component. For example, EnableDebugInstallation set to true gives "1" for each
            // DebugInstall variable that is written.
            var debugInstall = configurationFile.GeneralConfiguration.EnableDebugInstallation ? "1" : "0";
            var netCimServerHostname = configurationFile.GeneralConfiguration.NetCimServerHostName;

            if (serverAction == PackageConfigurationItemAction.Present)
            {
                setupConfigurationManager.SetConfigurationVariable(ConfigServerInstallFolder, configurationFile.ComponentConfiguration.NetCimServerComponent.NetCimServerConfiguration.InstallFolder);
                setupConfigurationManager.SetConfigurationVariable(ConfigServerLicenseKey, configurationFile.ComponentConfiguration.NetCimServerComponent.NetCimServerConfiguration.LicenseKey);
                setupConfigurationManager.SetConfigurationVariable(ConfigServerDebugInstall, debugInstall);
                // ServerHostname, which defaults to the local host, is also replaced by the
                // hostname from the general section.
                setupConfigurationManager.SetConfigurationVariable(ConfigServerHostname, netCimServerHostname);
                setupConfigurationManager.SetConfigurationVariable(ConfigServerPackageRootDrive, configurationFile.ComponentConfiguration.NetCimServerComponent.NetCimServerConfiguration.ContentSourceRootDrive);
                setupConfigurationManager.SetConfigurationVariable(ConfigServerSvcUserName, configurationFile.ComponentConfiguration.NetCimServerComponent.NetCimServerConfiguration.ServiceUser.UserName);
                // A null SecurePassword leaves the previous value in place, which is null by
                // default. Otherwise the password is converted to an ordinary string and stored,
                // and SetConfiguration later passes it to the engine.
                if (configurationFile.ComponentConfiguration.NetCimServerComponent.NetCimServerConfiguration.ServiceUser.SecurePassword != null)
                {
                    setupConfigurationManager.SetConfigurationVariable(ConfigServerSvcUserPw, CryptoHelper.ConvertSecureStringToString(configurationFile.ComponentConfiguration.NetCimServerComponent.NetCimServerConfiguration.ServiceUser.SecurePassword));
                }
                setupConfigurationManager.SetConfigurationVariable(ConfigServerDBDataSource, configurationFile.ComponentConfiguration.NetCimServerComponent.NetCimServerConfiguration.Database.DataSource);
                setupConfigurationManager.SetConfigurationVariable(ConfigServerDBName, configurationFile.ComponentConfiguration.NetCimServerComponent.NetCimServerConfiguration.Database.DbName);

                setupConfigurationManager.SetConfigurationVariable(ConfigWebConsoleInstallFolder, configurationFile.ComponentConfiguration.NetCimServerComponent.WebConsoleConfiguration.InstallFolder);
                setupConfigurationManager.SetConfigurationVariable(ConfigWebConsoleNetCimServerHostname, netCimServerHostname);
                setupConfigurationManager.SetConfigurationVariable(ConfigWebConsoleDebugInstall, debugInstall);

                setupConfigurationManager.SetConfigurationVariable(ConfigAgentBinariesInstallFolder, configurationFile.ComponentConfiguration.NetCimServerComponent.AgentBinariesConfiguration.InstallFolder);
                setupConfigurationManager.SetConfigurationVariable(ConfigAgentBinariesNetCimServerHostname, netCimServerHostname);

            }

            if (contentServerAction == PackageConfigurationItemAction.Present)
            {
                setupConfigurationManager.SetConfigurationVariable(ConfigContentServerInstallFolder, configurationFile.ComponentConfiguration.ContentServerComponentConfiguration.ContentServerConfiguration.InstallFolder);
                setupConfigurationManager.SetConfigurationVariable(ConfigContentServerDebugInstall, debugInstall);
                setupConfigurationManager.SetConfigurationVariable(ConfigContentServerNetCimServerHostname, netCimServerHostname);
                setupConfigurationManager.SetConfigurationVariable(ConfigContentServerPackageRootDrive, configurationFile.ComponentConfiguration.ContentServerComponentConfiguration.ContentServerConfiguration.ContentRootDrive);
                // The content server's HostName fills both ContentServerHostnameInternal and,
                // further down, PXEContentServerHostname.
                setupConfigurationManager.SetConfigurationVariable(ConfigContentServerHostnameInternal, configurationFile.ComponentConfiguration.ContentServerComponentConfiguration.ContentServerConfiguration.HostName);
                setupConfigurationManager.SetConfigurationVariable(ConfigContentServerSvcUserName, configurationFile.ComponentConfiguration.ContentServerComponentConfiguration.ContentServerConfiguration.ServiceUser.UserName);
                if (configurationFile.ComponentConfiguration.ContentServerComponentConfiguration.ContentServerConfiguration.ServiceUser.SecurePassword != null)
                {
                    setupConfigurationManager.SetConfigurationVariable(ConfigContentServerSvcUserPw, CryptoHelper.ConvertSecureStringToString(configurationFile.ComponentConfiguration.ContentServerComponentConfiguration.ContentServerConfiguration.ServiceUser.SecurePassword));
                }
                setupConfigurationManager.SetConfigurationVariable(ConfigContentServerMulticastInterfaceIPAddress, configurationFile.ComponentConfiguration.ContentServerComponentConfiguration.ContentServerConfiguration.Multicast.MulticastInterfaceIPAddress);
                // The port and rate numbers are stored as their decimal strings, so a command port
                // of 5555 becomes "5555".
                setupConfigurationManager.SetConfigurationVariable(ConfigContentServerMulticastCommandPort, configurationFile.ComponentConfiguration.ContentServerComponentConfiguration.ContentServerConfiguration.Multicast.MulticastCommandPort.ToString());
                setupConfigurationManager.SetConfigurationVariable(ConfigContentServerMulticastSenderIPAddress, configurationFile.ComponentConfiguration.ContentServerComponentConfiguration.ContentServerConfiguration.Multicast.MulticastSenderIPAddress);
                setupConfigurationManager.SetConfigurationVariable(ConfigContentServerMulticastSenderPort, configurationFile.ComponentConfiguration.ContentServerComponentConfiguration.ContentServerConfiguration.Multicast.MulticastSenderPort.ToString());
                setupConfigurationManager.SetConfigurationVariable(ConfigContentServerMulticastSenderRate, configurationFile.ComponentConfiguration.ContentServerComponentConfiguration.ContentServerConfiguration.Multicast.MulticastSendRate.ToString());
                setupConfigurationManager.SetConfigurationVariable(ConfigContentServerNetCimAdminUserName, configurationFile.ComponentConfiguration.ContentServerComponentConfiguration.ContentServerConfiguration.NetCimAdminUser.UserName);
                if (configurationFile.ComponentConfiguration.ContentServerComponentConfiguration.ContentServerConfiguration.NetCimAdminUser.SecurePassword != null)
                {                
                    setupConfigurationManager.SetConfigurationVariable(ConfigContentServerNetCimAdminPassword, CryptoHelper.ConvertSecureStringToString(configurationFile.ComponentConfiguration.ContentServerComponentConfiguration.ContentServerConfiguration.NetCimAdminUser.SecurePassword));
                }

                // PXE settings are only written together with the content server group, because
                // the NetCimPxe item belongs to that group.
                setupConfigurationManager.SetConfigurationVariable(ConfigPXEInstallFolder, configurationFile.ComponentConfiguration.ContentServerComponentConfiguration.PxeServerConfiguration.InstallFolder);
                setupConfigurationManager.SetConfigurationVariable(ConfigPXEDebugInstall, debugInstall);
                // Boolean settings become "1" or "0", the same format as the defaults.
                setupConfigurationManager.SetConfigurationVariable(ConfigPXEUnknownClientSupport, configurationFile.ComponentConfiguration.ContentServerComponentConfiguration.PxeServerConfiguration.EnableUnknownClientSupport ? "1" : "0");
                setupConfigurationManager.SetConfigurationVariable(ConfigPXEUseDhcpPort, configurationFile.ComponentConfiguration.ContentServerComponentConfiguration.PxeServerConfiguration.UseDhcpPort ? "1" : "0");
                setupConfigurationManager.SetConfigurationVariable(ConfigPXENetCimServerHostname, netCimServerHostname);
                setupConfigurationManager.SetConfigurationVariable(ConfigPXEContentServerHostname, configurationFile.ComponentConfiguration.ContentServerComponentConfiguration.ContentServerConfiguration.HostName);
                setupConfigurationManager.SetConfigurationVariable(ConfigPXESvcUserName, configurationFile.ComponentConfiguration.ContentServerComponentConfiguration.PxeServerConfiguration.ServiceUser.UserName);
                if (configurationFile.ComponentConfiguration.ContentServerComponentConfiguration.PxeServerConfiguration.ServiceUser.SecurePassword != null)
                {               
                    setupConfigurationManager.SetConfigurationVariable(ConfigPXESvcUserPw, CryptoHelper.ConvertSecureStringToString(configurationFile.ComponentConfiguration.ContentServerComponentConfiguration.PxeServerConfiguration.ServiceUser.SecurePassword));
                }
            }

            if (bootImageManagementAction == PackageConfigurationItemAction.Present)
            {
                setupConfigurationManager.SetConfigurationVariable(ConfigBootImageToolInstallFolder, configurationFile.ComponentConfiguration.BootImageManagementComponentConfiguration.BootImageToolConfiguration.InstallFolder);
                setupConfigurationManager.SetConfigurationVariable(ConfigBootImageToolDebugInstall, debugInstall);
                setupConfigurationManager.SetConfigurationVariable(ConfigBootImageToolNetCimServerHostname, netCimServerHostname);
                // OsdHandlerBinariesConfiguration.InstallFolder fills two variables: the boot
                // image tool's reference to the handler folder, and the handler's own install
                // folder.
                setupConfigurationManager.SetConfigurationVariable(ConfigBootImageToolOsdHandlerBinFolder, configurationFile.ComponentConfiguration.BootImageManagementComponentConfiguration.OsdHandlerBinariesConfiguration.InstallFolder);

                setupConfigurationManager.SetConfigurationVariable(ConfigOSDHandlerInstallFolder, configurationFile.ComponentConfiguration.BootImageManagementComponentConfiguration.OsdHandlerBinariesConfiguration.InstallFolder);
                setupConfigurationManager.SetConfigurationVariable(ConfigOSDHandlerDebugInstall, debugInstall);
            }

            if (virtualOSManagementAction == PackageConfigurationItemAction.Present)
            {
                // Only the install folder, the hostname and the data folder are set, because this
                // component has no debug flag.
                setupConfigurationManager.SetConfigurationVariable(ConfigVOSToolInstallFolder, configurationFile.ComponentConfiguration.VirtualOSManagementComponentConfiguration.VirtualOSToolConfiguration.InstallFolder);
                setupConfigurationManager.SetConfigurationVariable(ConfigVOSToolNetCimServerHostname, netCimServerHostname);
                setupConfigurationManager.SetConfigurationVariable(ConfigVOSToolDataFolder, configurationFile.ComponentConfiguration.VirtualOSManagementComponentConfiguration.VirtualOSToolConfiguration.DataFolder);
            }

        }
        #endregion

        #region Private methods

        /// <summary>
        /// Detaches itself, registers the groups and defaults, settles the launch action, and seeds
        /// the group actions from SetInitialActions or from the configuration file. After that it
        /// either plans at once in silent mode or passes control to the window.
        /// </summary>
        private void DetectionCompleted(object sender, DetectionCompletedEventArgs e)
        {
            // Detaching first means a later Detect call attaches a fresh handler, so this handler
            // never runs twice for one detection.
            setupDetectionManager.Completed -= DetectionCompleted;
            // Groups and defaults are registered once detection has finished. The Install check
            // below reads each item's Installable and State values from these groups.
            PrepareConfigurationGroups();

            if (setupAction == LaunchAction.Install)
            {
                // If any item the bundle holds is in any state other than NotInstalled, a requested
                // Install is treated as Modify. Groups with null PackageItems are skipped.
                if (setupConfigurationManager.PackageConfigurationItemGroups.Any(x => x.PackageItems != null && x.PackageItems.Any(y => y.Installable && y.State != PackageConfigurationItemState.NotInstalled)))
                {
                    setupAction = LaunchAction.Modify;
                }
            }

            // Only a zero error code counts as a successful detection.
            if (e.ErrorCode == 0)
            {
                bool configurationError = false;

                if (configurationFile == null)
                {
                    // Without a file, the initial group actions come from the launch action, which
                    // may already be Modify after the Install check above.
                    setupConfigurationManager.SetInitialActions(setupAction);
                    
                }
                else
                {
                    try
                    {
                        // An exception of any kind while applying, such as a missing group or a
                        // null section, is logged and ends the run with -1.
                        ApplyConfigurationFile();
                    }
                    catch (Exception ex)
                    {
                        configurationError = true;
                        exitCode = -1;
                        Engine.Log(LogLevel.Error, String.Format("Failed to apply configuration from configuration file. {0}", ex.Message));
                    }
                }
                
                if (!configurationError)
                {
                    if (isSilent)
                    {
                        Plan();
                    }
                    else
                    {
                        // The window receives the prepared configuration. Planning then waits for
                        // its PlanningRequested event.
                        setupUIManager.SetViewModel();
                    }
                }
                else
                {
                    if (isSilent)
                    {
                        // exitCode is already -1 from the catch above.
                        Exit();
                    }
                    else
                    {
                        // Closes the window and shows the dialog, which blocks until dismissed,
                        // then quits with -1.
                        setupUIManager.CloseUI();
                        ShowErrorDialog("Configuration error", "Failed to apply configuration from configuration file.");
                        Exit();
                    }
                }
            }
            else
            {
                // The detection code replaces exitCode. ShowErrorDialog(string) turns it into the
                // system's message text.
                exitCode = e.ErrorCode;

                if (isSilent)
                {
                    Exit();
                }
                else
                {
                    // The window stays open after the dialog, and the run quits through UIClosed.
                    ShowErrorDialog("DETECTION_FAILED");
                }
            }
        }

        /// <summary>
        /// Detaches itself and tells the window that planning has finished, whether it succeeded or
        /// not. After a successful plan, a silent run goes straight to Apply, while a window run
        /// waits for ApplyRequested.
        /// </summary>
        private void PlanningCompleted(object sender, PlanningCompletedEventArgs e)
        {
            setupPlanningManager.Completed -= PlanningCompleted;

            if (!isSilent)
            {
                setupUIManager.SetPlanningCompleted();
            }

            if (e.ErrorCode == 0)
            {
                if (isSilent)
                {
                    Apply();
                }
            }
            else
            {
                // On failure the engine's code is kept as the exit code. Silent runs quit; window
                // runs show the system text for the code and stay open.
                exitCode = e.ErrorCode;

                if (isSilent)
                {
                    Exit();
                }
                else
                {
                    ShowErrorDialog("PLANNING_FAILED");
                }
            }
        }

        /// <summary>
        /// The apply result always becomes the final exit code, replacing any earlier code from
        /// BAError. Silent runs quit here. A window run only reports whether the code was 0, then
        /// waits to be closed.
        /// </summary>
        private void ApplyCompleted(object sender, ApplyCompletedEventArgs e)
        {
            setupApplyManager.Completed -= ApplyCompleted;
            exitCode = e.ErrorCode;
            
            if (!isSilent)
            {
                setupUIManager.SetApplyCompleted(e.ErrorCode == 0);
            }
            else
            {
                Exit();
            }
        }

        /// <summary>
        /// The handler is attached before Execute, so a completion raised while Execute is still
        /// running is handled too.
        /// </summary>
        private void Detect()
        {            
            setupDetectionManager.Completed += DetectionCompleted;
            setupDetectionManager.Execute();
        }

        /// <summary>
        /// Pushes the configuration into the engine, then adjusts the launch action to match the
        /// group actions before planning. If all groups are Absent the action becomes Uninstall,
        /// and an Uninstall request with any group not Absent becomes Modify. For example, Install
        /// on a machine that already has the server becomes Modify in DetectionCompleted; if every
        /// group is then set to Absent, Plan turns the action into Uninstall.
        /// </summary>
        private void Plan()
        {
            // Must run before planning, so the engine plans with the current variable values.
            SetConfiguration();
            setupPlanningManager.Completed += PlanningCompleted;

            var allGroupsAreUninstall = setupConfigurationManager.PackageConfigurationItemGroups.All(x => x.Action == PackageConfigurationItemAction.Absent);

            if (setupAction != LaunchAction.Uninstall && allGroupsAreUninstall)
            {
                setupAction = LaunchAction.Uninstall;
            }
            else if (setupAction == LaunchAction.Uninstall && !allGroupsAreUninstall)
            {
                setupAction = LaunchAction.Modify;
            }


            // The action settled above goes to the planning manager together with the per-package
            // request states from the configuration manager.
            setupPlanningManager.Execute(setupAction, setupConfigurationManager.GetPackagesRequestState());
        }

        /// <summary>
        /// Attaches the completion handler and the per-package begin and completion handlers, then
        /// starts the apply phase. In silent mode the per-package handlers return without doing
        /// anything.
        /// </summary>
        private void Apply()
        {
            setupApplyManager.Completed += ApplyCompleted;
            setupApplyManager.PackageBegin += ApplyPackageBegin;
            setupApplyManager.PackageCompleted += ApplyPackageCompleted;
            setupApplyManager.Execute();
        }

        /// <summary>
        /// Uses the same name lookup as BAError: the package display name, then the related bundle
        /// name plus its version, then the raw ID. The line is flagged as an error when the
        /// package's code is nonzero.
        /// </summary>
        private void ApplyPackageCompleted(object sender, ApplyPackageCompletedEventArgs e)
        {
            if (!isSilent)
            {
                var package = bootstrapperApplicationData.Bundle.Packages.Where(x => x.ID == e.PackageID).SingleOrDefault();
                var relatedBundle = bootstrapperApplicationData.Bundle.RelatedBundles.Where(x => x.ProductCode.ToString("B").Equals(e.PackageID, StringComparison.InvariantCultureIgnoreCase)).SingleOrDefault();
                var packageName = package != null ? package.DisplayName : null;
                if (packageName == null)
                    packageName = relatedBundle != null ? String.Format("{0} {1}", bootstrapperApplicationData.Bundle.DisplayName, relatedBundle.Version.ToString()) : e.PackageID;

                string statusText = "execution completed";
                
                setupUIManager.AddSetupMessage(string.Format("'{0}' {1}.", packageName, statusText), e.ErrorCode != 0);
            }
        }

        private void ApplyPackageBegin(object sender, ApplyPackageBeginEventArgs e)
        {
            if (!isSilent)
            {
                var package = bootstrapperApplicationData.Bundle.Packages.Where(x => x.ID == e.PackageID).SingleOrDefault();
                var relatedBundle = bootstrapperApplicationData.Bundle.RelatedBundles.Where(x => x.ProductCode.ToString("B").Equals(e.PackageID, StringComparison.InvariantCultureIgnoreCase)).SingleOrDefault();
                var packageName = package != null ? package.DisplayName : null;
                if (packageName == null)
                    packageName = relatedBundle != null ? String.Format("{0} {1}", bootstrapperApplicationData.Bundle.DisplayName, relatedBundle.Version.ToString()) : e.PackageID;


                string statusText = "execution started";
                // Only packages found in the bundle get their planned action appended, as
                // "'<name>' execution started - <Action>."; a rollback uses RollBackAction and
                // adds "(rollback)". Related bundles and unknown IDs get the plain text.
                if (package != null)
                {
                    if (e.IsRollback)
                    {
                        statusText = string.Format("{0} - {1} (rollback)", statusText, package.RollBackAction);
                    }
                    else
                    {
                        statusText = string.Format("{0} - {1}", statusText, package.Action);
                    }
                }

                setupUIManager.AddSetupMessage(string.Format("'{0}' {1}.", packageName, statusText), false);
            }
        }

        /// <summary>
        /// Single exit point. Engine.Quit receives whatever exitCode holds at that moment, or 0 if
        /// no step has set it.
        /// </summary>
        private void Exit()
        {
            Engine.Quit(exitCode);
        }

        // The window and message boxes are made in methods of their own: under Mono, which has no
        // WPF, a silent run then never compiles code that names WPF types.
        private ISetupUIManager CreateSetupUIManager()
        {
            return new SetupUIManager(setupConfigurationManager);
        }

        /// <summary>
        /// Blocks until OK is pressed. The Help path in Run then quits with exit code 0.
        /// </summary>
        private void ShowHelp()
        {
            MessageBox.Show(@"
Command line parameters:

-q, -quiet, -s, -silent
Silent execution (no UI, use -configfile to pass configuration parameters).

-configfile=<ConfigFilePath>
Configuration file path (use in combination with silent parameter to execute silent with configuration parameters).

-encryptstring=<StringToEncrypt>
Since all passwords used in the configuration file must be enrypted, use this parameter to create an encrypted password string.
", "Help", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
        }

        /// <summary>
        /// The caption asks the user to copy the shown text. Per the help text, that encrypted
        /// string is meant for the password fields of the configuration file.
        /// </summary>
        private void ShowEncryptedString(string encryptedString)
        {
            MessageBox.Show(encryptedString, "Copy string with Ctrl+C");
        }

        private void ShowErrorDialog(string errorTitle, string errorMessage)
        {
            MessageBox.Show(errorMessage, errorTitle, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
        }

        /// <summary>
        /// Win32Exception is used only to get the system message text for exitCode; the exception
        /// is never thrown.
        /// </summary>
        private void ShowErrorDialog(string errorTitle)
        {
            var w = new Win32Exception(exitCode);

            ShowErrorDialog(errorTitle, w.Message);
        }

        #endregion
    }
}
