using System.ServiceProcess;
using log4net.Config;

namespace Velvenor.NetCim6.Agent.Wcf
{
    internal static class Program
    {
        internal static void Main()
        {
            // The Windows folder first: log4net's buffer, Agent.sdf, lies in it.
            AgentService.SetWindowsFolder();
            XmlConfigurator.Configure();
            ServiceBase.Run(new ServiceBase[] {new AgentService()});
        }
    }
}
