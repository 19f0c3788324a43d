using System;
using System.Configuration;
using System.Linq;
using System.Windows;
using CommonServiceLocator;
using log4net.Config;
using Velvenor.NetCim6.OsdHandler.Configuration;
using Velvenor.NetCim6.OsdHandler.Core;
using Velvenor.NetCim6.OsdHandler.Service;
using Velvenor.NetCim6.OsdHandler.View;

namespace Velvenor.NetCim6.OsdHandler
{
    /// <summary>
    /// The handler's start: runs the deployment handler in the context given by /ExecContext: (WinPE when absent)
    /// and hands each of its events to the service that shows it. The launcher (033) shuts the host down when the
    /// app ends with 100000 and reboots it otherwise.
    /// </summary>
    public partial class App : Application
    {
        private const string ExecContextArgument = "/ExecContext:";
        private const int ExitCodeShutdown = 100000;

        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            XmlConfigurator.Configure();

            string contextName = e.Args.Where(x => x.StartsWith(ExecContextArgument, StringComparison.OrdinalIgnoreCase))
                                       .Select(x => x.Substring(ExecContextArgument.Length)).FirstOrDefault();
            ExecContext context = contextName == null ? ExecContext.WinPE : (ExecContext)Enum.Parse(typeof(ExecContext), contextName, true);
            var section = (OsdHandlerSection)ConfigurationManager.GetSection("osdHandler");

            MainWindow = new MainWindow();
            MainWindow.Show();

            IServiceLocator services = ServiceLocator.Current;
            IRuntimeService runtimeService = services.GetInstance<IRuntimeService>();
            runtimeService.Start();
            services.GetInstance<IViewService>().SetLoadingView();

            IOsdHandlerService osdHandlerService = services.GetInstance<IOsdHandlerService>();
            osdHandlerService.Init(section, context);

            IJobExecutionService jobExecutionService = services.GetInstance<IJobExecutionService>();
            IBootMenuService bootMenuService = services.GetInstance<IBootMenuService>();
            IStatusService statusService = services.GetInstance<IStatusService>();
            osdHandlerService.HandlerActivitiesLoaded += (s, a) => jobExecutionService.ShowJobExecution(a.JobName, a.Activities);
            osdHandlerService.HandlerActivityStateChanged += (s, a) => jobExecutionService.SetActivityState(a.ID, a.State);
            osdHandlerService.HandlerActivityProgressChanged += (s, a) => jobExecutionService.SetActivityProgress(a.ID, a.ProgressMaxValue, a.ProgressCurrentValue, a.ExtendedValues);
            osdHandlerService.HandlerStatusInfoChanged += (s, a) => statusService.SetHeader(a.FirmwareType, a.HostName);
            osdHandlerService.HandlerShowHostRegistrationDialog += (s, a) =>
                services.GetInstance<IHostRegistrationService>().ShowHostRegistration(a.NetCimServerHostName, a.NetCimServerPort, a.SMBiosGuid);
            osdHandlerService.HandlerShowBootMenu += (s, a) => bootMenuService.ShowBootMenu(a.OsdSequences, a.BootMenuTimeout, a.HostManagementPasswordHash, a.HostName);
            osdHandlerService.HandlerJobStateChanged += (s, a) => bootMenuService.SetJobState(a.JobState);
            osdHandlerService.HandlerRunCompleted += (s, a) => runtimeService.Exit(a.Shutdown ? ExitCodeShutdown : 0);

            await osdHandlerService.ExecuteAsync();
        }
    }
}
