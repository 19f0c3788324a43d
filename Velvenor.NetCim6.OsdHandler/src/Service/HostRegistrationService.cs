using Velvenor.NetCim6.OsdHandler.Model;
using CommonServiceLocator;
using Velvenor.NetCim6.Common.HostManagement;
using Velvenor.NetCim6.OsdHandler.View;
using Velvenor.NetCim6.OsdHandler.ViewModel;
using System;
using System.Net;
using System.Reflection;
using System.Windows;
using log4net;
using Velvenor.NetCim6.OsdHandler.Util;

namespace Velvenor.NetCim6.OsdHandler.Service
{
    /// <summary>
    /// Drives the registration UI: a logon page first, then the host page; the server host and port
    /// kept here are used by Logon.
    /// </summary>
    public class HostRegistrationService : IHostRegistrationService
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private NetCimLogon logonView;
        private HostRegistration hostView;
        private string netCimServerHostName;
        private int netCimServerPort = 0;

        /// <summary>
        /// Must be called before Logon, which reads the stored host and port and the logon view
        /// created here.
        /// </summary>
        public void ShowHostRegistration(string netCimServerHostName, int netCimServerPort, Guid smBiosGuid)
        {
            this.netCimServerHostName = netCimServerHostName;
            this.netCimServerPort = netCimServerPort;

            // Both views are created once, on the first call, and reused on later calls; focus is
            // only set when a view is created.
            DispatchService.Invoke(new Action(() =>
                {
                    if (logonView == null)
                    {
                        logonView = new NetCimLogon();
                        logonView.UserNameTextBox.Focus();
                    }
                    if (hostView == null)
                    {
                        hostView = new HostRegistration();
                        hostView.HostNameTextBox.Focus();
                    }

                    ServiceLocator.Current.GetInstance<HostRegistrationViewModel>().SMBiosGuid = smBiosGuid;
                    // The logon page is always shown first; the host page is reached only through
                    // a successful Logon.
                    ServiceLocator.Current.GetInstance<HostRegistrationMainViewModel>().CurrentPage = logonView;
                }));

            ((IViewService)ServiceLocator.Current.GetService(typeof(IViewService))).SetHostRegistrationView();
        }

        public void Logon()
        {
            ((IStatusService)ServiceLocator.Current.GetService(typeof (IStatusService))).SetStatus(
                HandlerActivityState.InProgress, "Logging in...", false, false);

            // The password is taken from the password box as a SecureString, not read out as plain
            // text.
            NetworkCredential creds = new NetworkCredential(
                ServiceLocator.Current.GetInstance<NetCimLogonViewModel>().UserName, logonView.password.SecurePassword);

            // Stays false if the client Logon throws; the error is shown and the logon page stays
            // current.
            bool success = false;
            try
            {
                ((INetCimClientService) ServiceLocator.Current.GetService(typeof (INetCimClientService))).Logon(
                    netCimServerHostName, netCimServerPort, creds);
                success = true;
            }
            catch (Exception ex)
            {
                Log.Error("Logon failed.", ex);
                string message = string.Format("Logon failed. Error message: {0}", ex.Message);
                ((IMessageService) ServiceLocator.Current.GetService(typeof (IMessageService))).ShowMessage("Error", message, MessageBoxImage.Hand, MessageBoxButton.OK, MessageBoxResult.OK);
            }

            ((IStatusService)ServiceLocator.Current.GetService(typeof(IStatusService))).HideStatus(false);

            // CompletedLogon runs whether or not logon succeeded; the host view model is
            // initialised only on success.
            DispatchService.Invoke(new Action(() =>
                {
                    if (success)
                    {
                        ServiceLocator.Current.GetInstance<HostRegistrationViewModel>().Init();
                        ServiceLocator.Current.GetInstance<HostRegistrationMainViewModel>().CurrentPage = hostView;
                    }

                    ServiceLocator.Current.GetInstance<NetCimLogonViewModel>().CompletedLogon();
                }));
        }

        /// <summary>
        /// Two steps: add the host, then optionally create a deployment job. Both failures are
        /// reported with a message box, not rethrown.
        /// </summary>
        public void RegisterHost(string hostName, Guid smBiosGuid, int hardwareTypeID, int hostGroupID, bool createJob,
                                 bool shutdownEnabled, bool multicastEnabled)
        {
            ((IStatusService)ServiceLocator.Current.GetService(typeof(IStatusService))).SetStatus(
                HandlerActivityState.InProgress, "Registering host...", false, false);

            var hostAttributes = new HostAttributes
                {
                    Name = hostName,
                    BiosGuid = smBiosGuid,
                    HardwareTypeID = hardwareTypeID,
                    HostGroupID = hostGroupID
                };

            bool success = false;
            // Stays 0 if AddHost throws, and job creation is then skipped.
            int hostID = 0;
            try
            {
                hostID = ((INetCimClientService) ServiceLocator.Current.GetService(typeof (INetCimClientService))).
                                                 AddHost(hostAttributes);
            }
            catch (Exception ex)
            {
                Log.Error("Host registration failed. Could not add host.", ex);
                string message = string.Format("Host registration failed. Could not add host. Error message: {0}", ex.Message);
                ((IMessageService)ServiceLocator.Current.GetService(typeof(IMessageService))).ShowMessage("Error", message, MessageBoxImage.Hand, MessageBoxButton.OK, MessageBoxResult.OK);
            }

            // Only a positive ID counts as an added host.
            if (hostID > 0)
            {
                if (createJob)
                {
                    try
                    {
                        ((INetCimClientService)ServiceLocator.Current.GetService(typeof(INetCimClientService))).
                            CreateJob(hostID, shutdownEnabled, multicastEnabled);
                        // If job creation fails, the host stays added but success is false, so the
                        // registration page remains open.
                        success = true;
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Host registration failed. Host was added but no deployment job could be created.", ex);
                        string message = string.Format("Host registration failed. Host was added but no deployment job could be created. Error message: {0}", ex.Message);
                        ((IMessageService)ServiceLocator.Current.GetService(typeof(IMessageService))).ShowMessage("Error", message, MessageBoxImage.Hand, MessageBoxButton.OK, MessageBoxResult.OK);
                    }
                }
                else
                {
                    success = true;
                }
            }

            ((IStatusService) ServiceLocator.Current.GetService(typeof (IStatusService))).HideStatus(false);

            // CompleteSave always runs; the switch to the loading view and the close notification
            // happen only on success.
            DispatchService.Invoke(new Action(() =>
                {
                    ServiceLocator.Current.GetInstance<HostRegistrationViewModel>().CompleteSave();
                    if (success)
                    {
                        ((IViewService) ServiceLocator.Current.GetService(typeof (IViewService))).SetLoadingView();
                        ((IOsdHandlerService) ServiceLocator.Current.GetService(typeof (IOsdHandlerService))).
                                               HostRegistrationClosed(createJob);
                    }
                }));
        }
    }
}
