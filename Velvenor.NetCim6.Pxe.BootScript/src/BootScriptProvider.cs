using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Web;

namespace Velvenor.NetCim6.Pxe.BootScript
{
    public class BootScriptProvider
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string bindingPathTemplate = "http://localhost:{0}/BootScript";

        private IBootScriptProviderService service;
        private WebServiceHost host;

        private int bindingPort;
        private string bindingPath;

        public BootScriptProvider(int bindingPort, string contentServerRootPath, IDictionary<string, string> bootScripts, string paramsMethod)
        {
            if (Log.IsDebugEnabled) { Log.Debug("Configuration parameters:"); }
            if (Log.IsDebugEnabled) { Log.DebugFormat("bindingPort: \"{0}\"", bindingPort); }
            if (Log.IsDebugEnabled) { Log.DebugFormat("contentServerRootPath: \"{0}\"", contentServerRootPath); }
            if (Log.IsDebugEnabled) { Log.DebugFormat("paramsMethod: \"{0}\"", paramsMethod); }
            if (Log.IsDebugEnabled) { Log.Debug("BootScripts:"); }
            foreach (var bootScript in bootScripts)
            {
                if (Log.IsDebugEnabled) { Log.DebugFormat("BootScript name: \"{0}\", path: \"{1}\"", bootScript.Key, bootScript.Value); }
            }

            this.bindingPort = bindingPort;
            this.bindingPath = string.Format(bindingPathTemplate, bindingPort);
            if (Log.IsDebugEnabled) { Log.DebugFormat("bindingPath: \"{0}\"", this.bindingPath); }
            this.service = new BootScriptProviderService(contentServerRootPath, bootScripts, paramsMethod);
        }

        public void Start()
        {
            Log.Info("Starting BootScriptProvider...");

            this.host = new WebServiceHost(service, new Uri(bindingPath));

            host.AddServiceEndpoint(typeof(IBootScriptProviderService), new WebHttpBinding(), string.Empty);

            try
            {
                host.Open();
            }
            catch (Exception ex)
            {
                Log.Error("Failed to start BootScriptProvider.", ex);
                throw;
            }

            Log.Info("BootScriptProvider was started.");
        }

        public void Stop()
        {
            Log.Info("Stopping BootScriptProvider...");

            if (host != null)
            {
                try
                {
                    host.Close();
                    Log.Info("BootScriptProvider was stopped.");
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to stop BootScriptProvider.", ex);
                    throw;
                }
            }
        }
    }
}
