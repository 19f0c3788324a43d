using log4net;
using Velvenor.NetCim6.Pxe.BootScript;
using Velvenor.NetCim6.Pxe.BootScript.Configuration;
using Velvenor.NetCim6.Pxe.BootServer;
using Velvenor.NetCim6.Pxe.BootServer.Configuration;
using Velvenor.NetCim6.Pxe.Tftp;
using Velvenor.NetCim6.Pxe.Tftp.Configuration;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;

namespace Velvenor.NetCim6.Pxe
{
    /// <summary>
    /// Owns the three network-boot parts. Each part stays null when its section is disabled or when
    /// it needs addresses and none were found, so Start and Stop skip it.
    /// </summary>
    public class PxeServer
    {
        private const string configSectionBootScriptProvider = "bootScriptProvider";

        private const string configSectionTftpServer = "tftpServer";

        private const string configSectionPxeBootServer = "pxeBootServer";

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private BootScriptProvider bootScriptProvider;

        private TftpServer tftpServer;

        private PxeBootServer pxeBootServer;

        /// <summary>
        /// Filled once in the constructor. The same list instance is passed to both the TFTP server
        /// and the boot server.
        /// </summary>
        private List<IPAddress> ipAddresses;

        public PxeServer()
        {
            this.ipAddresses = new List<IPAddress>();
            // Addresses must be gathered before the Initialize calls, because the TFTP and
            // boot-server setup check this list and bind to it.
            try
            {
                // The appSetting BindingAddresses (comma-separated) names the addresses instead, such as
                // loopback, which Mono never reports as Up.
                string bindingAddresses = ConfigurationManager.AppSettings["BindingAddresses"];
                if (!string.IsNullOrEmpty(bindingAddresses))
                    this.ipAddresses.AddRange(bindingAddresses.Split(',').Select(x => IPAddress.Parse(x.Trim())));
                else
                (from x in NetworkInterface.GetAllNetworkInterfaces()
                 where x.OperationalStatus == OperationalStatus.Up
                 select x).ToList().ForEach(delegate(NetworkInterface x)
                {
                    // Only interfaces that are Up and only IPv4 unicast addresses are kept. A host
                    // with no such address leaves the list empty rather than failing.
                    this.ipAddresses.AddRange((from y in x.GetIPProperties().UnicastAddresses
                                               where y.Address.AddressFamily == AddressFamily.InterNetwork
                                               select y.Address).ToList());
                });
            }
            catch (Exception ex)
            {
                PxeServer.Log.Error("Failed to determine available IP addresses for binding.", ex);
                // Rethrown, so construction fails and none of the parts is created.
                throw;
            }
            // The boot-script provider binds by port only and does not use the address list.
            InitializeBootScriptProvider();
            InitializeTftpServer();
            InitializePxeBootServer();
        }

        public void Start()
        {
            PxeServer.Log.Info("Starting PXEServer...");
            // Parts start in this fixed order. If one Start throws, the exception propagates and
            // the parts after it are not started.
            if (this.bootScriptProvider != null)
            {
                this.bootScriptProvider.Start();
            }
            if (this.tftpServer != null)
            {
                this.tftpServer.Start();
            }
            if (this.pxeBootServer != null)
            {
                this.pxeBootServer.Start();
            }
            PxeServer.Log.Info("PXEServer was started.");
        }

        public void Stop()
        {
            PxeServer.Log.Info("Stopping PXEServer...");
            if (this.bootScriptProvider != null)
            {
                this.bootScriptProvider.Stop();
            }
            if (this.tftpServer != null)
            {
                this.tftpServer.Stop();
            }
            if (this.pxeBootServer != null)
            {
                this.pxeBootServer.Stop();
            }
            PxeServer.Log.Info("PXEServer was stopped.");
        }

        private void InitializeBootScriptProvider()
        {
            try
            {
                PxeServer.Log.DebugFormat("Reading BootScriptProvider configuration from section \"{0}\" in configuration file.", "bootScriptProvider");
                // GetSection returns null when the section is absent. The Enabled read then
                // throws, and the catch below logs and rethrows that error.
                BootScriptProviderSection bootScriptProviderSection = (BootScriptProviderSection)ConfigurationManager.GetSection("bootScriptProvider");
                PxeServer.Log.DebugFormat("Section \"{0}\" was loaded from configuration file.", "bootScriptProvider");
                if (bootScriptProviderSection.Enabled)
                {
                    PxeServer.Log.Info("BootScriptProvider is enabled.");
                    Dictionary<string, string> bootScriptPaths = new Dictionary<string, string>();
                    // This query is lazy, so it is enumerated again by the debug listing below.
                    IEnumerable<BootScriptProviderBootScriptElement> bootScripts = bootScriptProviderSection.BootScripts.Cast<BootScriptProviderBootScriptElement>();
                    foreach (BootScriptProviderBootScriptElement bootScript in bootScripts)
                    {
                        // A duplicate or null script Name makes Add throw, which fails the whole
                        // constructor through the rethrow below.
                        bootScriptPaths.Add(bootScript.Name, bootScript.Path);
                    }
                    // The guard skips building the debug lines and the second enumeration when
                    // debug logging is off.
                    if (PxeServer.Log.IsDebugEnabled)
                    {
                        PxeServer.Log.Debug("BootScriptProvider configuration:");
                        PxeServer.Log.DebugFormat("Config.Binding.Port: \"{0}\"", bootScriptProviderSection.Binding.Port);
                        PxeServer.Log.DebugFormat("Config.ContentServer.RootPath: \"{0}\"", bootScriptProviderSection.ContentServer.RootPath);
                        PxeServer.Log.DebugFormat("Config.BootScripts.ParamsMethod: \"{0}\"", bootScriptProviderSection.BootScripts.ParamsMethod);
                        PxeServer.Log.Debug("Config.BootScripts:");
                        foreach (BootScriptProviderBootScriptElement bootScript in bootScripts)
                        {
                            PxeServer.Log.DebugFormat("BootScript Name: \"{0}\", Path: \"{1}\"", bootScript.Name, bootScript.Path);
                        }
                    }
                    this.bootScriptProvider = new BootScriptProvider(bootScriptProviderSection.Binding.Port, bootScriptProviderSection.ContentServer.RootPath, bootScriptPaths, bootScriptProviderSection.BootScripts.ParamsMethod);
                }
                else
                {
                    PxeServer.Log.Info("BootScriptProvider is disabled.");
                }
            }
            catch (Exception ex)
            {
                PxeServer.Log.Error(string.Format("Failed to configure BootScriptProvider. Make sure the configuration file section \"{0}\" is valid.", "bootScriptProvider"), ex);
                throw;
            }
        }

        private void InitializeTftpServer()
        {
            try
            {
                PxeServer.Log.DebugFormat("Reading TFTPServer configuration from section \"{0}\" in configuration file.", "tftpServer");
                TftpServerSection tftpServerSection = (TftpServerSection)ConfigurationManager.GetSection("tftpServer");
                PxeServer.Log.DebugFormat("Section \"{0}\" was loaded from configuration file.", "tftpServer");
                if (tftpServerSection.Enabled)
                {
                    PxeServer.Log.Info("TFTPServer is enabled.");
                    // With no IPv4 address the method returns without throwing. tftpServer stays
                    // null and the service runs without it.
                    if (this.ipAddresses.Count == 0)
                    {
                        PxeServer.Log.Error("No IP addresses for binding found. TFTPServer cannot be configured correctly.");
                        return;
                    }
                    if (PxeServer.Log.IsDebugEnabled)
                    {
                        PxeServer.Log.Debug("TFTPServer configuration:");
                        PxeServer.Log.DebugFormat("Config.RootPath.Path: \"{0}\"", tftpServerSection.RootPath.Path);
                        PxeServer.Log.Debug("Binding IP addresses:");
                        foreach (IPAddress ipAddress in this.ipAddresses)
                        {
                            PxeServer.Log.DebugFormat("IP: \"{0}\"", ipAddress);
                        }
                    }
                    this.tftpServer = new TftpServer(this.ipAddresses, tftpServerSection.RootPath.Path);
                }
                else
                {
                    PxeServer.Log.Info("TFTPServer is disabled.");
                }
            }
            catch (Exception ex)
            {
                PxeServer.Log.Error(string.Format("Failed to configure TFTPServer. Make sure the configuration file section \"{0}\" is valid.", "tftpServer"), ex);
                throw;
            }
        }

        private void InitializePxeBootServer()
        {
            try
            {
                PxeServer.Log.DebugFormat("Reading PXEBootServer configuration from section \"{0}\" in configuration file.", "pxeBootServer");
                PxeBootServerSection pxeBootServerSection = (PxeBootServerSection)ConfigurationManager.GetSection("pxeBootServer");
                PxeServer.Log.DebugFormat("Section \"{0}\" was loaded from configuration file.", "pxeBootServer");
                if (pxeBootServerSection.Enabled)
                {
                    PxeServer.Log.Info("PXEBootServer is enabled.");
                    // Same rule as for TFTP: no addresses leaves pxeBootServer null without an
                    // exception.
                    if (this.ipAddresses.Count == 0)
                    {
                        PxeServer.Log.Error("No IP addresses for binding found. PXEBootServer cannot be configured correctly.");
                        return;
                    }
                    if (PxeServer.Log.IsDebugEnabled)
                    {
                        PxeServer.Log.Debug("PXEBootServer configuration:");
                        PxeServer.Log.DebugFormat("Config.SupportUnknownClients: \"{0}\"", pxeBootServerSection.SupportUnknownClients);
                        PxeServer.Log.DebugFormat("Config.UseDhcpPort: \"{0}\"", pxeBootServerSection.UseDhcpPort);
                        PxeServer.Log.Debug("Binding IP addresses:");
                        foreach (IPAddress ipAddress in this.ipAddresses)
                        {
                            PxeServer.Log.DebugFormat("IP: \"{0}\"", ipAddress);
                        }
                    }
                    this.pxeBootServer = new PxeBootServer(this.ipAddresses, pxeBootServerSection.SupportUnknownClients, pxeBootServerSection.UseDhcpPort);
                }
                else
                {
                    PxeServer.Log.Info("PXEBootServer is disabled.");
                }
            }
            catch (Exception ex)
            {
                PxeServer.Log.Error(string.Format("Failed to configure PXEBootServer. Make sure the configuration file section \"{0}\" is valid.", "pxeBootServer"), ex);
                throw;
            }
        }
    }
}
