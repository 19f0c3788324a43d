/*
 * Connects the setup engine's configuration model to the WPF view models in both directions.
 * SetViewModel copies package groups and configuration variables from the
 * SetupConfigurationManager into the view models, and SetConfiguration writes the edited values
 * back under the same variable names. The UI reaches the engine through IMainActions:
 * InvokePlanning and InvokeApply raise PlanningRequested and ApplyRequested. The engine updates
 * the UI through SetPlanningCompleted, SetApplyCompleted, AddSetupMessage and CloseUI, each of
 * which sends its change through the main window's Dispatcher. The main view model gets this
 * object as its action target only once SetViewModel has run, and closing the window raises
 * UIClosed.
 */
using Velvenor.NetCim6.Setup.SetupConfiguration;
using Velvenor.NetCim6.Setup.UI.Model;
using Velvenor.NetCim6.Setup.UI.ViewModel;
using Velvenor.NetCim6.Setup.UI.Window;
using Velvenor.NetCim6.Setup.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvenor.NetCim6.Setup.UI
{
    public class SetupUIManager : IMainActions, ISetupUIManager
    {
        /// <summary>
        /// Created in the constructor; every dispatcher call below uses this window's Dispatcher.
        /// </summary>
        MainWindow mainWindow;
        /// <summary>
        /// Holds the view models that are filled by SetViewModel and read back by SetConfiguration.
        /// </summary>
        ViewModelLocator viewModelLocator;

        /// <summary>
        /// Source of the values shown in the UI and the destination for the values written back; it
        /// is supplied by the caller.
        /// </summary>
        private SetupConfigurationManager setupConfigurationManager;

        /// <summary>
        /// Raised with null EventArgs once the main window has closed.
        /// </summary>
        public event EventHandler UIClosed;
        /// <summary>
        /// Raised with null EventArgs only after the UI values have been written into the
        /// configuration.
        /// </summary>
        public event EventHandler PlanningRequested;
        public event EventHandler ApplyRequested;

        /// <summary>
        /// The locator is created before the window. The window's constructor resolves its
        /// MainViewModel through ServiceLocator.Current.
        /// </summary>
        public SetupUIManager(SetupConfigurationManager setupConfigurationManager)
        {
            this.setupConfigurationManager = setupConfigurationManager;

            viewModelLocator = new ViewModelLocator();
            mainWindow = new MainWindow();
        }

        /// <summary>
        /// The Closed handler is attached before Show and detached again in MainWindowClosed.
        /// </summary>
        public void ShowUI()
        {
            mainWindow.Closed += MainWindowClosed; //assign closed handler to close SetupUI
            mainWindow.Show(); //show mainWindow
        }

        /// <summary>
        /// Maps each engine action to the UI action of the same name. A value outside the four
        /// listed cases becomes Unknown instead of throwing.
        /// </summary>
        private SetupComponentAction ConvertAction(PackageConfigurationItemAction action)
        {
            switch (action)
            {
                case PackageConfigurationItemAction.Present:
                    {
                        return SetupComponentAction.Present;
                    }
                case PackageConfigurationItemAction.Unknown:
                    {
                        return SetupComponentAction.Unknown;
                    }
                case PackageConfigurationItemAction.Repair:
                    {
                        return SetupComponentAction.Repair;
                    }
                case PackageConfigurationItemAction.Absent:
                    {
                        return SetupComponentAction.Absent;
                    }
                default:
                    {
                        return SetupComponentAction.Unknown;
                    }
            }
        }

        /// <summary>
        /// Reverse of the mapping above, used when SetConfiguration writes component choices back.
        /// Unlisted values fall back to Unknown.
        /// </summary>
        private PackageConfigurationItemAction ConvertAction(SetupComponentAction action)
        {
            switch (action)
            {
                case SetupComponentAction.Present:
                    {
                        return PackageConfigurationItemAction.Present;
                    }
                case SetupComponentAction.Unknown:
                    {
                        return PackageConfigurationItemAction.Unknown;
                    }
                case SetupComponentAction.Repair:
                    {
                        return PackageConfigurationItemAction.Repair;
                    }
                case SetupComponentAction.Absent:
                    {
                        return PackageConfigurationItemAction.Absent;
                    }
                default:
                    {
                        return PackageConfigurationItemAction.Unknown;
                    }
            }
        }

        /// <summary>
        /// The checks run in order, so mixed states favour Newer over Older. For example,
        /// {Installed, Older, Newer} gives Newer, and {Installed, NotInstalled} gives NotInstalled.
        /// An empty sequence gives Installed, because All is true when there are no items.
        /// </summary>
        private SetupComponentState ConsolidateStates(IEnumerable<PackageConfigurationItemState> states)
        {
            if (states.All(x => x.Equals(PackageConfigurationItemState.Installed)))
            {
                return SetupComponentState.Installed;
            }
            else if (states.Any(x => x.Equals(PackageConfigurationItemState.Newer)))
            {
                return SetupComponentState.Newer;
            }
            else if (states.Any(x => x.Equals(PackageConfigurationItemState.Older)))
            {
                return SetupComponentState.Older;
            }
            else
            {
                return SetupComponentState.NotInstalled;
            }
        }

        /// <summary>
        /// The components sequence is a deferred LINQ query, so ConvertAction and ConsolidateStates
        /// run when InitializeComponents enumerates it. The window title uses
        /// ProductVersion.ToString(3), which turns 6.2.1432.7 into "6.2.1432". For the host name,
        /// the first non-default, non-empty value among the five variables wins, in list order. If
        /// there is none, the first default non-empty value is used. If that also fails, the result
        /// is null.
        /// </summary>
        public void SetViewModel()
        {
            //component selection view --> component list
            IEnumerable<SetupComponent> setupComponents = setupConfigurationManager.PackageConfigurationItemGroups.Select(x => new SetupComponent(x.ID, x.DisplayName, x.AvailableActions.Select(y => ConvertAction(y)), ConvertAction(x.Action), ConsolidateStates(x.PackageItems.Select(y => y.State)), x.Installable));

            //main view --> window name
            viewModelLocator.Main.WindowName = string.Format("{0} {1}", setupConfigurationManager.ProductName, setupConfigurationManager.ProductVersion.ToString(3)); //major.minor.build

            // component selection view --> init component list
            viewModelLocator.ComponentSelection.InitializeComponents(setupComponents);

            //NetCim server host name -> use first variable which is not default and has value or, if no var value assigned, take the first default value
            // shared setting --> NetCimServerHostName
            viewModelLocator.SharedSettings.NetCimServerHostName =
                (new List<ConfigurationVariable>()
                {
                    setupConfigurationManager.ConfigurationVariables["ServerHostname"],
                    setupConfigurationManager.ConfigurationVariables["BootImageToolNetCimServerHostname"],
                    setupConfigurationManager.ConfigurationVariables["ContentServerNetCimServerHostname"],
                    setupConfigurationManager.ConfigurationVariables["PXENetCimServerHostname"],
                    setupConfigurationManager.ConfigurationVariables["VOSToolNetCimServerHostname"]
                }
                .Where(x => !x.IsDefaultValue && !string.IsNullOrEmpty(x.Value)).Select(x => x.Value)
                .FirstOrDefault() ??
                (new List<ConfigurationVariable>()
                {
                    setupConfigurationManager.ConfigurationVariables["ServerHostname"],
                    setupConfigurationManager.ConfigurationVariables["BootImageToolNetCimServerHostname"],
                    setupConfigurationManager.ConfigurationVariables["ContentServerNetCimServerHostname"],
                    setupConfigurationManager.ConfigurationVariables["PXENetCimServerHostname"],
                    setupConfigurationManager.ConfigurationVariables["VOSToolNetCimServerHostname"]
                }
                .Where(x => x.IsDefaultValue && !string.IsNullOrEmpty(x.Value)).Select(x => x.Value)
                .FirstOrDefault()));

            //use the first variable value which is not default
            // shared setting --> debug install enabled
            ConfigurationVariable debugInstallVariable = (new List<ConfigurationVariable>()
            {
                setupConfigurationManager.ConfigurationVariables["ServerDebugInstall"],
                setupConfigurationManager.ConfigurationVariables["BootImageToolDebugInstall"],
                setupConfigurationManager.ConfigurationVariables["OSDHandlerDebugInstall"],
                setupConfigurationManager.ConfigurationVariables["ContentServerDebugInstall"],
                setupConfigurationManager.ConfigurationVariables["PXEDebugInstall"],
                setupConfigurationManager.ConfigurationVariables["WebConsoleDebugInstall"]
            }.Where(x => !x.IsDefaultValue)
            .FirstOrDefault());
            // The first non-default debug variable decides the shared flag. Only the exact string
            // "1" counts as enabled, so "0", "" or "true" all give false. For example, if
            // ServerDebugInstall is default and PXEDebugInstall is non-default "1", the result is
            // true. The flag is null only when all six variables are default.
            bool? debugInstallEnabled = debugInstallVariable != null ? debugInstallVariable.Value == "1" : (bool?)null;

            // Falls back to default-valued variables when none of the six was changed.
            if (!debugInstallEnabled.HasValue)
            {
                // This pass runs only when all six variables are default, so it always picks the
                // first list entry, ServerDebugInstall. That guarantees a value for the
                // DebugInstallEnabled assignment below.
                debugInstallVariable =
                    (new List<ConfigurationVariable>()
                    {
                        setupConfigurationManager.ConfigurationVariables["ServerDebugInstall"],
                        setupConfigurationManager.ConfigurationVariables["BootImageToolDebugInstall"],
                        setupConfigurationManager.ConfigurationVariables["OSDHandlerDebugInstall"],
                        setupConfigurationManager.ConfigurationVariables["ContentServerDebugInstall"],
                        setupConfigurationManager.ConfigurationVariables["PXEDebugInstall"],
                        setupConfigurationManager.ConfigurationVariables["WebConsoleDebugInstall"]
                    }.Where(x => x.IsDefaultValue)
                    .FirstOrDefault());
                debugInstallEnabled = debugInstallVariable != null ? debugInstallVariable.Value == "1" : (bool?)null;
            }

            //apply view --> log view
            viewModelLocator.Apply.LogFilePath = setupConfigurationManager.LogFilePath;

            //apply views --> configuration settings for server
            viewModelLocator.SharedSettings.DebugInstallEnabled = debugInstallEnabled.Value;

            // Server values are copied as raw strings. SetConfiguration writes them back under the
            // same variable names.
            viewModelLocator.Server.InstallationDirectoryPath = setupConfigurationManager.ConfigurationVariables["ServerInstallFolder"].Value;
            viewModelLocator.Server.LicenseKey = setupConfigurationManager.ConfigurationVariables["ServerLicenseKey"].Value;
            viewModelLocator.Server.PackageRootDrive = setupConfigurationManager.ConfigurationVariables["ServerPackageRootDrive"].Value;
            viewModelLocator.Server.ServiceLoginUserName = setupConfigurationManager.ConfigurationVariables["ServerSvcUserName"].Value;
            viewModelLocator.Server.DBDataSource = setupConfigurationManager.ConfigurationVariables["ServerDBDataSource"].Value;
            viewModelLocator.Server.DBName = setupConfigurationManager.ConfigurationVariables["ServerDBName"].Value;

            // web console specific settings
            viewModelLocator.WebConsole.InstallationDirectoryPath = setupConfigurationManager.ConfigurationVariables["WebConsoleInstallFolder"].Value;

            // agent binaries specific settings
            viewModelLocator.AgentBinaries.InstallationDirectoryPath = setupConfigurationManager.ConfigurationVariables["AgentBinariesInstallFolder"].Value;

            // content server specific settings
            viewModelLocator.ContentServer.InstallationDirectoryPath = setupConfigurationManager.ConfigurationVariables["ContentServerInstallFolder"].Value;
            viewModelLocator.ContentServer.HostNameInternal = setupConfigurationManager.ConfigurationVariables["ContentServerHostnameInternal"].Value;
            viewModelLocator.ContentServer.PackageRootDrive = setupConfigurationManager.ConfigurationVariables["ContentServerPackageRootDrive"].Value;
            viewModelLocator.ContentServer.ServiceLoginUserName = setupConfigurationManager.ConfigurationVariables["ContentServerSvcUserName"].Value;
            viewModelLocator.ContentServer.MulticastInterfaceIPAddress = setupConfigurationManager.ConfigurationVariables["ContentServerMulticastInterfaceIPAddress"].Value;
            // int.Parse throws FormatException when the stored value is empty or not an integer,
            // which aborts the rest of SetViewModel. SetConfiguration writes these ports and the
            // rate back with ToString.
            viewModelLocator.ContentServer.MulticastCommandPort = int.Parse(setupConfigurationManager.ConfigurationVariables["ContentServerMulticastCommandPort"].Value);
            viewModelLocator.ContentServer.MulticastSenderIPAddress = setupConfigurationManager.ConfigurationVariables["ContentServerMulticastSenderIPAddress"].Value;
            viewModelLocator.ContentServer.MulticastSenderPort = int.Parse(setupConfigurationManager.ConfigurationVariables["ContentServerMulticastSenderPort"].Value);
            viewModelLocator.ContentServer.MulticastSenderRate = int.Parse(setupConfigurationManager.ConfigurationVariables["ContentServerMulticastSenderRate"].Value);

            // pxe server specific settings
            viewModelLocator.PxeServer.InstallationDirectoryPath = setupConfigurationManager.ConfigurationVariables["PXEInstallFolder"].Value;
            viewModelLocator.PxeServer.ServiceLoginUserName = setupConfigurationManager.ConfigurationVariables["PXESvcUserName"].Value;
            // Only the exact value "1" is read as true. SetConfiguration writes these flags back
            // as "1" or "0", so the values round-trip.
            viewModelLocator.PxeServer.SupportUnknownClients = setupConfigurationManager.ConfigurationVariables["PXEUnknownClientSupport"].Value == "1";
            viewModelLocator.PxeServer.UseDhcpPort = setupConfigurationManager.ConfigurationVariables["PXEUseDhcpPort"].Value == "1";

            //brik mgr specific settings
            viewModelLocator.BootImageTool.ToolInstallationDirectoryPath = setupConfigurationManager.ConfigurationVariables["BootImageToolInstallFolder"].Value;
            // This path comes from OSDHandlerInstallFolder, but SetConfiguration writes it to both
            // BootImageToolOsdHandlerBinFolder and OSDHandlerInstallFolder.
            viewModelLocator.BootImageTool.OsdHandlerBinariesInstallationDirectoryPath = setupConfigurationManager.ConfigurationVariables["OSDHandlerInstallFolder"].Value;

            // vos tool specific settings
            viewModelLocator.VirtualOSTool.InstallationDirectoryPath = setupConfigurationManager.ConfigurationVariables["VOSToolInstallFolder"].Value;
            viewModelLocator.VirtualOSTool.DataFolderPath = setupConfigurationManager.ConfigurationVariables["VOSToolDataFolder"].Value;

            // Gives the main view model this object as IMainActions, so its commands reach
            // InvokePlanning and InvokeApply.
            viewModelLocator.Main.Actions = this;
        }

        /// <summary>
        /// Copies the UI state back into the configuration manager. Component actions are set on
        /// the matching package groups, and every setting is stored as a string variable. The
        /// shared debug flag and host name fan out to each component that has its own copy,
        /// including the WebConsole and AgentBinaries host name variables, which SetViewModel does
        /// not read.
        /// </summary>
        private void SetConfiguration()
        {
            // Booleans are written as "1" or "0" to match the == "1" test used when reading.
            string debugInstallValue = (viewModelLocator.SharedSettings.DebugInstallEnabled) ? "1" : "0";
            // A null host name from SetViewModel is passed through unchanged to every hostname
            // variable below.
            string netCimServerHostName = viewModelLocator.SharedSettings.NetCimServerHostName;

            //components        
            foreach (SetupComponent component in viewModelLocator.ComponentSelection.Components)
            {
                // First throws InvalidOperationException if no group has the component's ID. The
                // IDs come from these same groups in SetViewModel, so each should match. If two
                // groups share an ID, only the first one is updated.
                setupConfigurationManager.PackageConfigurationItemGroups.Where(x => x.ID == component.ID).First().SetAction(ConvertAction(component.Action));
            }

            // common settings
            setupConfigurationManager.SetConfigurationVariable("ServerInstallFolder", viewModelLocator.Server.InstallationDirectoryPath);
            setupConfigurationManager.SetConfigurationVariable("ServerLicenseKey", viewModelLocator.Server.LicenseKey);
            setupConfigurationManager.SetConfigurationVariable("ServerDebugInstall", debugInstallValue);
            setupConfigurationManager.SetConfigurationVariable("ServerPackageRootDrive", viewModelLocator.Server.PackageRootDrive);
            setupConfigurationManager.SetConfigurationVariable("ServerHostname", netCimServerHostName);
            setupConfigurationManager.SetConfigurationVariable("ServerDBDataSource", viewModelLocator.Server.DBDataSource);
            setupConfigurationManager.SetConfigurationVariable("ServerDBName", viewModelLocator.Server.DBName);
            setupConfigurationManager.SetConfigurationVariable("ServerSvcUserName", viewModelLocator.Server.ServiceLoginUserName);

            // The password variable is written only when a password was entered. A null
            // SecureString leaves the variable unwritten instead of storing an empty value. The
            // helper turns the SecureString into a plain string before it is stored.
            if (viewModelLocator.Server.ServiceLoginPassword != null)
            {
                setupConfigurationManager.SetConfigurationVariable("ServerSvcUserPw", CryptoHelper.ConvertSecureStringToString(viewModelLocator.Server.ServiceLoginPassword));
            }

            // web console configuration
            setupConfigurationManager.SetConfigurationVariable("WebConsoleInstallFolder", viewModelLocator.WebConsole.InstallationDirectoryPath);
            // The web console has no dedicated host name field in the UI; it receives the shared
            // value.
            setupConfigurationManager.SetConfigurationVariable("WebConsoleNetCimServerHostname", netCimServerHostName);
            setupConfigurationManager.SetConfigurationVariable("WebConsoleDebugInstall", debugInstallValue);

            //agent binaries configuration
            setupConfigurationManager.SetConfigurationVariable("AgentBinariesInstallFolder", viewModelLocator.AgentBinaries.InstallationDirectoryPath);
            // The agent binaries likewise receive only the shared host name.
            setupConfigurationManager.SetConfigurationVariable("AgentBinariesNetCimServerHostname", netCimServerHostName);

            // content server configuration
            setupConfigurationManager.SetConfigurationVariable("ContentServerInstallFolder", viewModelLocator.ContentServer.InstallationDirectoryPath);
            setupConfigurationManager.SetConfigurationVariable("ContentServerDebugInstall", debugInstallValue);
            setupConfigurationManager.SetConfigurationVariable("ContentServerNetCimServerHostname", netCimServerHostName);
            setupConfigurationManager.SetConfigurationVariable("ContentServerPackageRootDrive", viewModelLocator.ContentServer.PackageRootDrive);
            setupConfigurationManager.SetConfigurationVariable("ContentServerHostnameInternal", viewModelLocator.ContentServer.HostNameInternal);
            setupConfigurationManager.SetConfigurationVariable("ContentServerSvcUserName", viewModelLocator.ContentServer.ServiceLoginUserName);

            // Same rule as the server password: nothing is written while the field is null.
            if (viewModelLocator.ContentServer.ServiceLoginPassword != null)
            {
                setupConfigurationManager.SetConfigurationVariable("ContentServerSvcUserPw", CryptoHelper.ConvertSecureStringToString(viewModelLocator.ContentServer.ServiceLoginPassword));
            }

            setupConfigurationManager.SetConfigurationVariable("ContentServerMulticastInterfaceIPAddress", viewModelLocator.ContentServer.MulticastInterfaceIPAddress);
            // The numeric fields are written with ToString, which SetViewModel parses back with
            // int.Parse.
            setupConfigurationManager.SetConfigurationVariable("ContentServerMulticastCommandPort", viewModelLocator.ContentServer.MulticastCommandPort.ToString());
            setupConfigurationManager.SetConfigurationVariable("ContentServerMulticastSenderIPAddress", viewModelLocator.ContentServer.MulticastSenderIPAddress);
            setupConfigurationManager.SetConfigurationVariable("ContentServerMulticastSenderPort", viewModelLocator.ContentServer.MulticastSenderPort.ToString());
            setupConfigurationManager.SetConfigurationVariable("ContentServerMulticastSenderRate", viewModelLocator.ContentServer.MulticastSenderRate.ToString());

            //pxe server configuration
            setupConfigurationManager.SetConfigurationVariable("PXEInstallFolder", viewModelLocator.PxeServer.InstallationDirectoryPath);
            setupConfigurationManager.SetConfigurationVariable("PXEDebugInstall", debugInstallValue);
            setupConfigurationManager.SetConfigurationVariable("PXEUnknownClientSupport", viewModelLocator.PxeServer.SupportUnknownClients ? "1" : "0");
            setupConfigurationManager.SetConfigurationVariable("PXEUseDhcpPort", viewModelLocator.PxeServer.UseDhcpPort ? "1" : "0");
            setupConfigurationManager.SetConfigurationVariable("PXENetCimServerHostname", netCimServerHostName);
            // PXE reuses the content server's internal host name; it has no field of its own.
            setupConfigurationManager.SetConfigurationVariable("PXEContentServerHostname", viewModelLocator.ContentServer.HostNameInternal);
            setupConfigurationManager.SetConfigurationVariable("PXESvcUserName", viewModelLocator.PxeServer.ServiceLoginUserName);

            // As with the other service passwords, a null field skips the write.
            if (viewModelLocator.PxeServer.ServiceLoginPassword != null)
            {
                setupConfigurationManager.SetConfigurationVariable("PXESvcUserPw", CryptoHelper.ConvertSecureStringToString(viewModelLocator.PxeServer.ServiceLoginPassword));
            }

            //brik mgr configuration
            setupConfigurationManager.SetConfigurationVariable("BootImageToolInstallFolder", viewModelLocator.BootImageTool.ToolInstallationDirectoryPath);
            setupConfigurationManager.SetConfigurationVariable("BootImageToolDebugInstall", debugInstallValue);
            setupConfigurationManager.SetConfigurationVariable("BootImageToolNetCimServerHostname", netCimServerHostName);

            // The same path is also written to OSDHandlerInstallFolder two lines below.
            setupConfigurationManager.SetConfigurationVariable("BootImageToolOsdHandlerBinFolder", viewModelLocator.BootImageTool.OsdHandlerBinariesInstallationDirectoryPath);

            //osd handler configuration
            //osd install folder is the same as brik mgr osd handler bin folder
            setupConfigurationManager.SetConfigurationVariable("OSDHandlerInstallFolder", viewModelLocator.BootImageTool.OsdHandlerBinariesInstallationDirectoryPath);
            setupConfigurationManager.SetConfigurationVariable("OSDHandlerDebugInstall", debugInstallValue);

            // vos tool configuration
            setupConfigurationManager.SetConfigurationVariable("VOSToolInstallFolder", viewModelLocator.VirtualOSTool.InstallationDirectoryPath);
            setupConfigurationManager.SetConfigurationVariable("VOSToolNetCimServerHostname", netCimServerHostName);
            setupConfigurationManager.SetConfigurationVariable("VOSToolDataFolder", viewModelLocator.VirtualOSTool.DataFolderPath);
        }

        /// <summary>
        /// The flag is set inside a delegate handed to DispatchService together with the window's
        /// Dispatcher, so the engine never touches the view model directly.
        /// </summary>
        public void SetPlanningCompleted()
        {
            DispatchService.Invoke(() => { viewModelLocator.Plan.PlanningCompleted = true; }, mainWindow.Dispatcher);
        }
        /// <summary>
        /// success selects Success and false selects Error. SetupState is assigned before
        /// ApplyCompleted inside the same delegate, so anything reacting to ApplyCompleted sees the
        /// final state.
        /// </summary>
        public void SetApplyCompleted(bool success)
        {
            DispatchService.Invoke(() =>
            {
                viewModelLocator.Apply.SetupState = success ? SetupState.Success : SetupState.Error;
                viewModelLocator.Apply.ApplyCompleted = true;
            }, mainWindow.Dispatcher);
        }

        /// <summary>
        /// Detaching first means a later ShowUI call does not leave a duplicate handler behind.
        /// </summary>
        private void MainWindowClosed(object sender, EventArgs e)
        {
            mainWindow.Closed -= MainWindowClosed;
            OnUIClosed(); //raise event to let engine close application
        }

        private void OnUIClosed()
        {
            // The null check skips raising when nobody subscribed; handlers receive null
            // EventArgs.
            if (UIClosed != null) this.UIClosed(this, null);
        }

        private void OnPlanningRequested()
        {
            // Raised from InvokePlanning after SetConfiguration has run.
            if (PlanningRequested != null) this.PlanningRequested(this, null);
        }

        private void OnApplyRequested()
        {
            // Raised from InvokeApply with no copy of the UI values.
            if (ApplyRequested != null) this.ApplyRequested(this, null);
        }

        /// <summary>
        /// SetConfiguration must come first so that PlanningRequested handlers see the values
        /// entered in the UI.
        /// </summary>
        public void InvokePlanning()
        {
            SetConfiguration();
            OnPlanningRequested();
        }

        /// <summary>
        /// No UI values are copied here. Apply works with the configuration as InvokePlanning last
        /// wrote it.
        /// </summary>
        public void InvokeApply()
        {
            OnApplyRequested();
        }

        /// <summary>
        /// The message goes to the apply view model through the window's dispatcher.
        /// </summary>
        public void AddSetupMessage(string message, bool isError)
        {
            DispatchService.Invoke(() => { viewModelLocator.Apply.AddSetupMessage(message, isError); }, mainWindow.Dispatcher);
        }

        /// <summary>
        /// Closing the window fires Closed, so when ShowUI attached the handler, this also ends
        /// with UIClosed being raised.
        /// </summary>
        public void CloseUI()
        {
            //relay close
            DispatchService.Invoke(() => { mainWindow.Close(); }, mainWindow.Dispatcher);
        }
    }
}
