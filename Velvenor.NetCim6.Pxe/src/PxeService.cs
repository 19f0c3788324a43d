using System;
using System.ComponentModel;
using System.Reflection;
using System.ServiceProcess;
using log4net;

namespace Velvenor.NetCim6.Pxe
{
    public class PxeService : ServiceBase
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private PxeServer pxeServer;

        private IContainer components;

        public PxeService()
        {
            InitializeComponent();

            try
            {
                Log.Debug("Instantiating PXEServer...");
                pxeServer = new PxeServer();
                Log.Debug("PXEServer was instantiated.");
            }
            catch (Exception e)
            {
                Log.Error("Failed to instantiate PXEServer.", e);
                // Rethrow after logging so a server that cannot be created ends the process rather
                // than leaving a service with no server.
                throw;
            }
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                pxeServer.Start();
            }
            catch (Exception ex)
            {
                Log.Error("Failed to start service.", ex);
                // Rethrowing makes the start fail, so the service is not reported as running.
                throw;
            }
        }

        protected override void OnStop()
        {
            // Stop errors are only logged, never rethrown, so shutdown still completes.
            try
            {
                pxeServer.Stop();
            }
            catch (Exception ex)
            {
                Log.Error("An error occured when stopping the service.", ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            ServiceName = "Service1";
        }
    }
}
