/*
 * Backs the popup window. Once the view reports it has loaded, it asks the agent for its
 * configuration, shows the host group, sequence and virtual OS details, and enables local recovery
 * only when both rapid recovery and virtual OS boot are on. Recovery takes two steps: Recover
 * swaps its button for a confirmation button, Cancel swaps back, and Confirm asks the agent to
 * restart and recover the current OSD sequence, then shuts the application down. The agent client
 * is resolved from the service locator on each use, so ViewModelLocator must have configured it
 * first.
 */
using System;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Velvenor.NetCim6.Agent.Common;
using Velvenor.NetCim6.Agent.SysTray.Properties;
using Velvenor.NetCim6.Agent.SysTray.Service;
using CommonServiceLocator;

namespace Velvenor.NetCim6.Agent.SysTray.ViewModel
{
    /// <summary>
	/// This class contains properties that the popup view can data bind to.
	/// </summary>
	public class PopupViewModel : ViewModelBase
    {
        private RelayCommand loadedCommand;
        private RelayCommand recoverCommand;
        private RelayCommand recoverConfirmCommand;
        private RelayCommand recoverCancelCommand;

        private string hostGroupName;
        private string sequenceName;
        private string virtualOSName;
        private string virtualOSVersion;

        private bool isLocalRecoveryEnabled;
        private Visibility localRecoveryButtonVisibility;
        private Visibility localRecoveryConfirmButtonVisibility;

        /// <summary>
        /// Initializes a new instance of the PopupViewModel class.
        /// </summary>
        public PopupViewModel()
        {
            // Until ViewLoaded receives a configuration, both recovery buttons stay hidden and
            // both recovery commands stay disabled.
            isLocalRecoveryEnabled = false;
            localRecoveryButtonVisibility = Visibility.Collapsed;
            localRecoveryConfirmButtonVisibility = Visibility.Collapsed;

            loadedCommand = new RelayCommand(
                () => { ViewLoaded(); },
                () => { return true; }
                );

            recoverCommand = new RelayCommand(
                () => { DoRecover(); },
                () => { return IsLocalRecoveryEnabled; }
                );

            // Runs the same action as Recover but with confirmed set, which performs the restart
            // instead of showing the confirmation button.
            recoverConfirmCommand = new RelayCommand(
                () => { DoRecover(true); },
                () => { return IsLocalRecoveryEnabled; }
                );
            
            recoverCancelCommand = new RelayCommand(
                () => { CancelRecovery(); },
                () => { return true; }
                );
        }

        public string HostGroupName
        {
            get
            {
                return hostGroupName;
            }

            set
            {
                hostGroupName = value;
                RaisePropertyChanged("HostGroupName");
            }
        }

        public string SequenceName { 
            get
            {
                return sequenceName;
            }

            set
            {
                sequenceName = value;
                RaisePropertyChanged("SequenceName");
            }
        }

        public string VirtualOSName
        {
            get
            {
                return virtualOSName;
            }

            set
            {
                virtualOSName = value;
                RaisePropertyChanged("VirtualOSName");
            }
        }

        public string VirtualOSVersion
        {
            get
            {
                return virtualOSVersion;
            }

            set
            {
                virtualOSVersion = value;
                RaisePropertyChanged("VirtualOSVersion");
            }
        }

        public bool IsLocalRecoveryEnabled
        {
            get
            {
                return isLocalRecoveryEnabled;
            }

            set
            {
                isLocalRecoveryEnabled = value;
                RaisePropertyChanged("IsLocalRecoveryEnabled");
                // Notify both recovery commands so bound buttons re-query their enabled state
                // after the flag changes.
                recoverCommand.RaiseCanExecuteChanged();
                recoverConfirmCommand.RaiseCanExecuteChanged();
            }
        }

        public Visibility LocalRecoveryButtonVisibility
        {
            get { return localRecoveryButtonVisibility; }
            set
            {
                localRecoveryButtonVisibility = value;
                RaisePropertyChanged("LocalRecoveryButtonVisibility");
            }
        }

        public Visibility LocalRecoveryConfirmButtonVisibility
        {
            get { return localRecoveryConfirmButtonVisibility; }
            set
            {
                localRecoveryConfirmButtonVisibility = value;
                RaisePropertyChanged("LocalRecoveryConfirmButtonVisibility");
            }
        }

        public ICommand RecoverCommand
        {
            get
            {
                return recoverCommand;
            }
        }

        public ICommand RecoverConfirmCommand
        {
            get
            {
                return recoverConfirmCommand;
            }
        }

        public ICommand RecoverCancelCommand
        {
            get
            {
                return recoverCancelCommand;
            }
        }

        public ICommand LoadedCommand
        {
            get
            {
                return loadedCommand;
            }
        }

        private void ViewLoaded()
        {
            // The agent client returns null on any failure; in that case the popup keeps its empty
            // fields and hidden recovery buttons.
            NetCimConfig netCimConfig = CommonServiceLocator.ServiceLocator.Current.GetInstance<INetCimAgentClient>().GetNetCimConfig();

            if (netCimConfig != null)
            {
                // Both flags are required: for example, rapid recovery on with VirtualOSBoot off
                // gives false, which later hides the recover button.
                IsLocalRecoveryEnabled = netCimConfig.LocalRapidRecoveryEnabled && netCimConfig.VirtualOSBoot;

                // Must come after the assignment above, because ChangeRecoveryButtons reads
                // IsLocalRecoveryEnabled.
                ChangeRecoveryButtons();

                HostGroupName = netCimConfig.HostGroupName;
                SequenceName = netCimConfig.SequenceName;
                VirtualOSName = netCimConfig.VirtualOSName;
                // For example, a VirtualOSVersion of "2" becomes "Version 2 (…)", with the
                // last-modified timestamp in parentheses after ToLocalTime converts it.
                VirtualOSVersion = String.Format("Version {0} ({1})",
                    netCimConfig.VirtualOSVersion,
                    netCimConfig.VirtualOSVersionLastModified.ToLocalTime()
                );
            }
        }

        /// <summary>
        /// Never shows both buttons. With confirmation, only the confirm button is visible;
        /// otherwise the recover button shows only if recovery is enabled.
        /// </summary>
        private void ChangeRecoveryButtons(bool showConfirmation = false)
        {
            if (showConfirmation == true)
            {
                LocalRecoveryButtonVisibility = Visibility.Collapsed;
                LocalRecoveryConfirmButtonVisibility = Visibility.Visible;
            }
            else
            {
                LocalRecoveryButtonVisibility = IsLocalRecoveryEnabled ? Visibility.Visible : Visibility.Collapsed;
                LocalRecoveryConfirmButtonVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Only restores the button state; nothing is sent to the agent.
        /// </summary>
        private void CancelRecovery()
        {
            ChangeRecoveryButtons();
        }

        /// <summary>
        /// With confirmed false, this only switches to the confirmation button; the confirm command
        /// passes true to send the request.
        /// </summary>
        private void DoRecover(bool confirmed = false)
        {
            if (confirmed == true)
            {
                CommonServiceLocator.ServiceLocator.Current.GetInstance<INetCimAgentClient>().RestartAndRecoverCurrentOsdSequence();
                // Shutdown runs even when the request failed, because the client discards its
                // exceptions.
                Application.Current.Shutdown();

                return;
            }

            ChangeRecoveryButtons(true);
        }
    }
}
