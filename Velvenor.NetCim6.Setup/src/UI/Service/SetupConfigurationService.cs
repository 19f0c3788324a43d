/*
 * Builds the setup configuration from the current wizard view models and writes it to a file. Save
 * resolves each view model through ServiceLocator and turns each component's chosen action into a
 * desired state. It only collects a component's detailed settings when that state is not Absent;
 * an absent component keeps its state but has null sub-sections. The finished tree goes to
 * NetCimSetupConfigurationManager.SaveConfiguration, so every view model read here must be
 * resolvable and already filled in.
 */
using System;
using System.Linq;
using System.Security;

using CommonServiceLocator;
using Velvenor.NetCim6.Setup.UI.Model;
using Velvenor.NetCim6.Setup.UI.ViewModel;
using SetupConfig = Velvenor.NetCim6.Setup.SetupConfiguration;

namespace Velvenor.NetCim6.Setup.UI.Service
{
	class SetupConfigurationService : ISetupConfigurationService
	{
		/// <summary>
		/// The selection list must contain components with the IDs Server, ContentServer,
		/// BootImageManagement and VirtualOSManagement; First throws InvalidOperationException if
		/// any of them is missing.
		/// </summary>
		public void Save(string filePath)
		{
			// An action other than Present or Absent becomes Unknown, which is not Absent, so the
			// server settings are still collected for it.
			SetupConfig.DesiredComponentState desiredNetCimServerState = ConvertAction(ServiceLocator.Current.GetInstance<ComponentSelectionViewModel>().Components.Where(y => y.ID == "Server").First().Action);

			SetupConfig.NetCimServerConfiguration NetCimServerConfiguration = null;
			SetupConfig.WebConsoleConfiguration WebConsoleConfiguration = null;
			SetupConfig.AgentBinariesConfiguration AgentBinariesConfiguration = null;

			if (desiredNetCimServerState != SetupConfig.DesiredComponentState.Absent)
			{
				// The host name comes from the shared settings, the same property later written to
				// GeneralConfiguration.
				NetCimServerConfiguration = new SetupConfig.NetCimServerConfiguration
				{
					InstallFolder = ServiceLocator.Current.GetInstance<ServerViewModel>().InstallationDirectoryPath,
					LicenseKey = ServiceLocator.Current.GetInstance<ServerViewModel>().LicenseKey,
					HostName = ServiceLocator.Current.GetInstance<SharedSettingsViewModel>().NetCimServerHostName,
					ContentSourceRootDrive = ServiceLocator.Current.GetInstance<ServerViewModel>().PackageRootDrive,
					Database = new SetupConfig.Database
					{
						DataSource = ServiceLocator.Current.GetInstance<ServerViewModel>().DBDataSource,
						DbName = ServiceLocator.Current.GetInstance<ServerViewModel>().DBName
					},
					ServiceUser = new SetupConfig.User
					{
						UserName = ServiceLocator.Current.GetInstance<ServerViewModel>().ServiceLoginUserName
					}
				};
				// A password page the user never left with Next has no password to save.
				if (ServiceLocator.Current.GetInstance<ServerViewModel>().ServiceLoginPassword != null)
					NetCimServerConfiguration.ServiceUser.SetPassword(ServiceLocator.Current.GetInstance<ServerViewModel>().ServiceLoginPassword);

				// The web console and agent binaries belong to the server component and are only
				// filled in when it is not Absent.
				WebConsoleConfiguration = new SetupConfig.WebConsoleConfiguration
				{
					InstallFolder = ServiceLocator.Current.GetInstance<WebConsoleViewModel>().InstallationDirectoryPath
				};
				AgentBinariesConfiguration = new SetupConfig.AgentBinariesConfiguration
				{
					InstallFolder = ServiceLocator.Current.GetInstance<AgentBinariesViewModel>().InstallationDirectoryPath
				};
			}

			// The same Absent test decides whether the content server and PXE settings are
			// collected.
			SetupConfig.DesiredComponentState desiredContentpServerState = ConvertAction(ServiceLocator.Current.GetInstance<ComponentSelectionViewModel>().Components.Where(y => y.ID == "ContentServer").First().Action);

			SetupConfig.ContentServerConfiguration ContentServerConfiguration = null;
			SetupConfig.PxeServerConfiguration PxeServerConfiguration = null;

			if (desiredContentpServerState != SetupConfig.DesiredComponentState.Absent)
			{
				// The admin user gets an empty name and password, assigned directly rather than
				// through SetPassword; only the service users take passwords from their view
				// models.
				ContentServerConfiguration = new SetupConfig.ContentServerConfiguration
				{
					InstallFolder = ServiceLocator.Current.GetInstance<ContentServerViewModel>().InstallationDirectoryPath,
					HostName = ServiceLocator.Current.GetInstance<ContentServerViewModel>().HostNameInternal,
					ContentRootDrive = ServiceLocator.Current.GetInstance<ContentServerViewModel>().PackageRootDrive,
					ServiceUser = new SetupConfig.User
					{
						UserName = ServiceLocator.Current.GetInstance<ContentServerViewModel>().ServiceLoginUserName
					},
					Multicast = new SetupConfig.Multicast
					{
						MulticastInterfaceIPAddress = ServiceLocator.Current.GetInstance<ContentServerViewModel>().MulticastInterfaceIPAddress,
						MulticastCommandPort = ServiceLocator.Current.GetInstance<ContentServerViewModel>().MulticastCommandPort,
						MulticastSenderIPAddress = ServiceLocator.Current.GetInstance<ContentServerViewModel>().MulticastSenderIPAddress,
						MulticastSenderPort = ServiceLocator.Current.GetInstance<ContentServerViewModel>().MulticastSenderPort,
						MulticastSendRate = ServiceLocator.Current.GetInstance<ContentServerViewModel>().MulticastSenderRate
					},
					NetCimAdminUser = new SetupConfig.User
					{
						UserName = string.Empty,
						Password = string.Empty
					}
				};
				// As for the server, a null password leaves the service user without one instead
				// of passing null to SetPassword.
				if (ServiceLocator.Current.GetInstance<ContentServerViewModel>().ServiceLoginPassword != null)
					ContentServerConfiguration.ServiceUser.SetPassword(ServiceLocator.Current.GetInstance<ContentServerViewModel>().ServiceLoginPassword);

				// PXE settings come from their own view model but are stored under the content
				// server component.
				PxeServerConfiguration = new SetupConfig.PxeServerConfiguration
				{
					InstallFolder = ServiceLocator.Current.GetInstance<PxeServerViewModel>().InstallationDirectoryPath,
					UseDhcpPort = ServiceLocator.Current.GetInstance<PxeServerViewModel>().UseDhcpPort,
					EnableUnknownClientSupport = ServiceLocator.Current.GetInstance<PxeServerViewModel>().SupportUnknownClients,
					ServiceUser = new SetupConfig.User
					{
						UserName = ServiceLocator.Current.GetInstance<PxeServerViewModel>().ServiceLoginUserName
					}
				};
				if (ServiceLocator.Current.GetInstance<PxeServerViewModel>().ServiceLoginPassword != null)
					PxeServerConfiguration.ServiceUser.SetPassword(ServiceLocator.Current.GetInstance<PxeServerViewModel>().ServiceLoginPassword);
			}

			SetupConfig.DesiredComponentState desiredBootImageManagementState = ConvertAction(ServiceLocator.Current.GetInstance<ComponentSelectionViewModel>().Components.Where(y => y.ID == "BootImageManagement").First().Action);

			SetupConfig.BootImageToolConfiguration BootImageToolConfiguration = null;
			SetupConfig.OsdHandlerBinariesConfiguration OsdHandlerBinariesConfiguration = null;

			if (desiredBootImageManagementState != SetupConfig.DesiredComponentState.Absent)
			{
				// Both boot image sections read their folders from the one BootImageToolViewModel.
				BootImageToolConfiguration = new SetupConfig.BootImageToolConfiguration
				{
					InstallFolder = ServiceLocator.Current.GetInstance<BootImageToolViewModel>().ToolInstallationDirectoryPath,
				};

				OsdHandlerBinariesConfiguration = new SetupConfig.OsdHandlerBinariesConfiguration
				{
					InstallFolder = ServiceLocator.Current.GetInstance<BootImageToolViewModel>().OsdHandlerBinariesInstallationDirectoryPath,
				};
			}


			SetupConfig.DesiredComponentState desiredVirtualOSManagementState = ConvertAction(ServiceLocator.Current.GetInstance<ComponentSelectionViewModel>().Components.Where(y => y.ID == "VirtualOSManagement").First().Action);

			SetupConfig.VirtualOSToolConfiguration VirtualOSToolConfiguration = null;

			// Only the install and data folders are collected; they are saved in the section whose
			// element is named VOSManagementComponentConfiguration.
			if (desiredVirtualOSManagementState != SetupConfig.DesiredComponentState.Absent)
			{
				VirtualOSToolConfiguration = new SetupConfig.VirtualOSToolConfiguration
				{
					InstallFolder = ServiceLocator.Current.GetInstance<VirtualOSToolViewModel>().InstallationDirectoryPath,
					DataFolder = ServiceLocator.Current.GetInstance<VirtualOSToolViewModel>().DataFolderPath,
				};
			}


			// Every component section is created with its desired state even when its detailed
			// settings are null, so the state is always set.
			SetupConfig.NetCimSetupConfiguration setupConfig = new SetupConfig.NetCimSetupConfiguration
			{
				GeneralConfiguration = new SetupConfig.GeneralConfiguration
				{
					NetCimServerHostName = ServiceLocator.Current.GetInstance<SharedSettingsViewModel>().NetCimServerHostName,
					EnableDebugInstallation = ServiceLocator.Current.GetInstance<SharedSettingsViewModel>().DebugInstallEnabled
				},
				ComponentConfiguration = new SetupConfig.ComponentConfiguration
				{
					NetCimServerComponent = new SetupConfig.NetCimServerComponentConfiguration
					{
						DesiredComponentState = desiredNetCimServerState,
						NetCimServerConfiguration = NetCimServerConfiguration,
						WebConsoleConfiguration = WebConsoleConfiguration,
						AgentBinariesConfiguration = AgentBinariesConfiguration
					},
					ContentServerComponentConfiguration = new SetupConfig.ContentServerComponentConfiguration
					{
						DesiredComponentState = desiredContentpServerState,
						ContentServerConfiguration = ContentServerConfiguration,
						PxeServerConfiguration = PxeServerConfiguration
					},
					BootImageManagementComponentConfiguration = new SetupConfig.BootImageManagementComponentConfiguration
					{
						DesiredComponentState = desiredBootImageManagementState,
						BootImageToolConfiguration = BootImageToolConfiguration,
						OsdHandlerBinariesConfiguration = OsdHandlerBinariesConfiguration
					},
					VirtualOSManagementComponentConfiguration = new SetupConfig.VirtualOSManagementComponentConfiguration
					{
						DesiredComponentState = desiredVirtualOSManagementState,
						VirtualOSToolConfiguration = VirtualOSToolConfiguration
					}
				}
			};



			// Writing the file is left to SaveConfiguration; Save catches nothing, so any
			// exception it throws passes to the caller.
			SetupConfig.NetCimSetupConfigurationManager.SaveConfiguration(filePath, setupConfig);
		}


		/// <summary>
		/// Present and Absent map directly, and every other action becomes Unknown. Save treats
		/// Unknown like Present when it decides whether to collect settings.
		/// </summary>
		private SetupConfig.DesiredComponentState ConvertAction(SetupComponentAction action)
		{
			switch (action)
			{
				case SetupComponentAction.Present:
					return SetupConfig.DesiredComponentState.Present;

				case SetupComponentAction.Absent:
					return SetupConfig.DesiredComponentState.Absent;

				default:
					return SetupConfig.DesiredComponentState.Unknown;
			}
		}

	}
}
