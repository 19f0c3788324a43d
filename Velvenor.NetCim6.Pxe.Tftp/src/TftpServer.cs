using CodePlex.JPMikkers.TFTP;
using log4net;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Reflection;

namespace Velvenor.NetCim6.Pxe.Tftp
{
    public class TftpServer
    {
        // Port 69 unless the appSetting TftpPort names another.
        private static readonly int bindingPort = int.Parse(ConfigurationManager.AppSettings["TftpPort"] ?? "69");
        private List<TFTPServer> tftpServers;
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public TftpServer(IEnumerable<IPAddress> bindingAddresses, string rootPath)
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug("Configuration parameters:");
                Log.DebugFormat("rootPath: \"{0}\"", rootPath);
                Log.Debug("Binding IP addresses:");
                foreach (var address in bindingAddresses)
                {
                    Log.DebugFormat("IP: \"{0}\"", address);
                }
            }

            tftpServers = new List<TFTPServer>();

            foreach (var tftpServerIpAddress in bindingAddresses)
            {
                var tftpServer = new TFTPServer();
                tftpServers.Add(tftpServer);

                // Create name for Tftp server endpoint.
                tftpServer.Name = string.Format("{0}:{1}", tftpServerIpAddress, bindingPort);

                #region Set Tftp server configuration parameters

                tftpServer.EndPoint = new IPEndPoint(tftpServerIpAddress, bindingPort);
                tftpServer.ResponseTimeout = 2000;
                tftpServer.Retries = 5;
                tftpServer.WindowSize = 1;
                tftpServer.Ttl = 99;
                tftpServer.SinglePort = true;
                tftpServer.DontFragment = false;
                tftpServer.RootPath = rootPath;
                tftpServer.AllowRead = true;
                tftpServer.AllowWrite = false;
                tftpServer.AutoCreateDirectories = false;
                tftpServer.ConvertPathSeparator = true;

                #endregion

                #region Log Tftp server deails

                tftpServer.OnTrace += this.TftpServer_OnTrace;
                tftpServer.OnStatusChange += this.TftpServer_OnStatusChange;

                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat("Created TFTPServer endpoint \"{0}\" with configuration:", tftpServer.Name);
                    Log.DebugFormat("EndPoint Address: \"{0}\", Port: \"{1}\"", tftpServer.EndPoint.Address, tftpServer.EndPoint.Port);
                    Log.DebugFormat("ResponseTimeout: \"{0}\"", tftpServer.ResponseTimeout);
                    Log.DebugFormat("Retries: \"{0}\"", tftpServer.Retries);
                    Log.DebugFormat("WindowSize: \"{0}\"", tftpServer.WindowSize);
                    Log.DebugFormat("Ttl: \"{0}\"", tftpServer.Ttl);
                    Log.DebugFormat("SinglePort: \"{0}\"", tftpServer.SinglePort);
                    Log.DebugFormat("DontFragment: \"{0}\"", tftpServer.DontFragment);
                    Log.DebugFormat("RootPath: \"{0}\"", tftpServer.RootPath);
                    Log.DebugFormat("AllowRead: \"{0}\"", tftpServer.AllowRead);
                    Log.DebugFormat("AllowWrite: \"{0}\"", tftpServer.AllowWrite);
                    Log.DebugFormat("AutoCreateDirectories: \"{0}\"", tftpServer.AutoCreateDirectories);
                    Log.DebugFormat("ConvertPathSeparator: \"{0}\"", tftpServer.ConvertPathSeparator);
                }
                #endregion
            }
        }

        public void Start()
        {
            Log.Info("Starting TFTPServer endpoints...");

            foreach (var tftpServer in this.tftpServers)
            {
                try
                {
                    Log.InfoFormat("Starting TFTPServer endpoint \"{0}\".", tftpServer.Name);
                    tftpServer.Start();
                    Log.InfoFormat("Started TFTPServer endpoint \"{0}\".", tftpServer.Name);
                }
                catch (Exception ex) 
                {
                    Log.Error(string.Format("Failed to start TFTPServer endpoint \"{0}\".", tftpServer.Name), ex);
                    throw;
                }
            }
        }

        public void Stop()
        {
            Log.Info("Stopping TFTPServer endpoints...");

            foreach (var tftpServer in this.tftpServers)
            {
                try
                {
                    Log.InfoFormat("Stopping TFTPServer endpoint \"{0}\".", tftpServer.Name);
                    tftpServer.Stop();
                    Log.InfoFormat("Stopped TFTPServer endpoint \"{0}\".", tftpServer.Name);
                }
                catch (Exception ex)
                {
                    Log.Error(string.Format("Failed to stop TFTPServer endpoint \"{0}\".", tftpServer.Name), ex);
                    throw;
                }
            }
        }

        private void TftpServer_OnStatusChange(object sender, TFTPStopEventArgs e)
        {
            try
            {
                var tftpServer = (TFTPServer)sender;
                var logMessage = string.Format("TFTPServer endpoint \"{0}\" changed status.", tftpServer.Name);

                if(e != null)
                    logMessage = string.Format("{0} Reason: \"{1}\".", logMessage, e.Reason);

                Log.Info(logMessage);
            }
            catch (Exception) { }
        }

        private void TftpServer_OnTrace(object sender, TFTPTraceEventArgs e)
        {
            try
            {
                var tftpServer = (TFTPServer)sender;
                var logMessage = string.Format("TFTPServer endpoint \"{0}\".", tftpServer.Name);
                
                if (e != null) 
                    logMessage = string.Format("{0} Activity: \"{1}\".", logMessage, e.Message);

                Log.Info(logMessage);
            }
            catch (Exception) { }
        }
    }
}
