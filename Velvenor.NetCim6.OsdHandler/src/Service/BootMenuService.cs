using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Timers;
using CommonServiceLocator;
using Velvenor.NetCim6.Common.HostGroupManagement;
using Velvenor.NetCim6.OsdHandler.Model;
using Velvenor.NetCim6.OsdHandler.Util;
using Velvenor.NetCim6.OsdHandler.View;
using Velvenor.NetCim6.OsdHandler.ViewModel;

namespace Velvenor.NetCim6.OsdHandler.Service
{
    /// <summary>
    /// The boot menu of a deployed host. Its entries stay disabled while the handler checks for jobs or recovers
    /// automatically; once no job is found the countdown starts, and when it runs out the first sequence boots. A
    /// timeout of 0 or less boots the first sequence a second later, without a countdown. Input on the window stops
    /// the countdown.
    /// </summary>
    public class BootMenuService : IBootMenuService
    {
        private readonly Timer timer = new Timer(1000);
        private BootMenu bootMenuView;
        private ConfirmRecovery confirmRecoveryView;
        private int bootMenuTimeout;
        private int secondsLeft;
        private string hostManagementPasswordHash;

        public BootMenuService()
        {
            timer.Elapsed += Timer_Elapsed;
        }

        public bool BootMenuTimerIsRunning
        {
            get { return timer.Enabled; }
        }

        private IOsdHandlerService OsdHandlerService
        {
            get { return ServiceLocator.Current.GetInstance<IOsdHandlerService>(); }
        }

        private IStatusService StatusService
        {
            get { return ServiceLocator.Current.GetInstance<IStatusService>(); }
        }

        public void ShowBootMenu(IEnumerable<OsdSequence> osdSequences, int bootMenuTimeout, string hostManagementPasswordHash, string hostName)
        {
            this.bootMenuTimeout = bootMenuTimeout;
            this.hostManagementPasswordHash = hostManagementPasswordHash;

            foreach (OsdSequence osdSequence in osdSequences)
            {
                osdSequence.LastRapidRecoveryTime = OsdHandlerService.GetSequenceRecoveryTime(osdSequence);
            }

            DispatchService.Invoke(() =>
            {
                if (bootMenuView == null)
                {
                    bootMenuView = new BootMenu();
                    confirmRecoveryView = new ConfirmRecovery();
                }

                var bootMenuViewModel = ServiceLocator.Current.GetInstance<BootMenuViewModel>();
                bootMenuViewModel.OsdSequences = new ObservableCollection<OsdSequence>(osdSequences);
                bootMenuViewModel.ControlsEnabled = false;
                ServiceLocator.Current.GetInstance<BootMenuMainViewModel>().CurrentPage = bootMenuView;
            });

            ServiceLocator.Current.GetInstance<IViewService>().SetBootMenuView(hostName);
        }

        public void SetJobState(JobState jobState)
        {
            switch (jobState)
            {
                case JobState.JobCheck:
                    StatusService.SetStatus(HandlerActivityState.InProgress, "Checking for jobs...");
                    break;

                case JobState.AutoRecovery:
                    StatusService.SetStatus(HandlerActivityState.InProgress, "Recovering sequences...");
                    break;

                case JobState.NoJob:
                    StatusService.HideStatus();
                    DispatchService.Invoke(() => ServiceLocator.Current.GetInstance<BootMenuViewModel>().ControlsEnabled = true);
                    // The recovery menu's state waits for a choice only after this event, so even without a
                    // countdown the default sequence boots on the timer's first tick.
                    secondsLeft = bootMenuTimeout;
                    if (bootMenuTimeout > 0)
                    {
                        ShowCountdown();
                    }

                    timer.Start();
                    break;
            }
        }

        public void StopBootMenuTimer()
        {
            timer.Stop();
            StatusService.HideStatus();
        }

        public void BootSequence(OsdSequence osdSequence)
        {
            timer.Stop();
            DispatchService.Invoke(() => ServiceLocator.Current.GetInstance<BootMenuViewModel>().ControlsEnabled = false);
            StatusService.SetStatus(HandlerActivityState.InProgress, string.Format("Starting {0}...", osdSequence.Name));
            OsdHandlerService.SetBootSequence(osdSequence.ID);
        }

        public void RecoverSequence(OsdSequence osdSequence)
        {
            StopBootMenuTimer();
            DispatchService.Invoke(() =>
            {
                var confirmRecoveryViewModel = ServiceLocator.Current.GetInstance<ConfirmRecoveryViewModel>();
                confirmRecoveryViewModel.OsdSequence = osdSequence;
                confirmRecoveryViewModel.PasswordRequired = !string.IsNullOrEmpty(hostManagementPasswordHash);
                confirmRecoveryView.password.Clear();
                ServiceLocator.Current.GetInstance<BootMenuMainViewModel>().CurrentPage = confirmRecoveryView;
            });
        }

        /// <summary>
        /// Recovers the sequence being confirmed, once the host management password, where the host group has one,
        /// matches its hash. Then boots it when asked, else returns to the menu.
        /// </summary>
        public void ConfirmRecovery(bool bootAfterRecovery)
        {
            var confirmRecoveryViewModel = ServiceLocator.Current.GetInstance<ConfirmRecoveryViewModel>();
            OsdSequence osdSequence = confirmRecoveryViewModel.OsdSequence;

            if (confirmRecoveryViewModel.PasswordRequired)
            {
                string password = null;
                DispatchService.Invoke(() => password = confirmRecoveryView.password.Password);
                if (!string.Equals(new HashValue { NewValue = password }.GetHashedValue(), hostManagementPasswordHash, StringComparison.OrdinalIgnoreCase))
                {
                    StatusService.SetStatus(HandlerActivityState.CompletedError, "Wrong host management password.");
                    DispatchService.Invoke(confirmRecoveryViewModel.CompletedConfirm);
                    return;
                }
            }

            StatusService.SetStatus(HandlerActivityState.InProgress, string.Format("Recovering {0}...", osdSequence.Name));
            bool recovered = OsdHandlerService.RecoverSequence(osdSequence.ID);
            if (recovered)
            {
                osdSequence.LastRapidRecoveryTime = OsdHandlerService.GetSequenceRecoveryTime(osdSequence);
            }

            DispatchService.Invoke(() =>
            {
                confirmRecoveryViewModel.CompletedConfirm();
                ServiceLocator.Current.GetInstance<BootMenuMainViewModel>().CurrentPage = bootMenuView;
            });

            if (!recovered)
            {
                StatusService.SetStatus(HandlerActivityState.CompletedError, string.Format("Recovery of {0} failed.", osdSequence.Name));
            }
            else if (bootAfterRecovery)
            {
                BootSequence(osdSequence);
            }
            else
            {
                StatusService.SetStatus(HandlerActivityState.CompletedSuccess, string.Format("{0} recovered.", osdSequence.Name));
            }
        }

        public void CancelRecovery()
        {
            StatusService.HideStatus();
            DispatchService.Invoke(() => ServiceLocator.Current.GetInstance<BootMenuMainViewModel>().CurrentPage = bootMenuView);
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            secondsLeft--;
            if (secondsLeft > 0)
            {
                ShowCountdown();
            }
            else
            {
                BootDefaultSequence();
            }
        }

        private void ShowCountdown()
        {
            StatusService.SetStatus(HandlerActivityState.InProgress, string.Format("Starting {0} in {1} s. Press any key to choose.", DefaultSequence.Name, secondsLeft));
        }

        private OsdSequence DefaultSequence
        {
            get { return ServiceLocator.Current.GetInstance<BootMenuViewModel>().OsdSequences.First(); }
        }

        private void BootDefaultSequence()
        {
            BootSequence(DefaultSequence);
        }
    }
}
