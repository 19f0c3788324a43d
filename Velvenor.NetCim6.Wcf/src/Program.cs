using System.ServiceProcess;
using log4net.Config;

namespace Velvenor.NetCim6.Wcf
{
    internal static class Program
    {
        internal static void Main()
        {
            // Configures log4net from the app config before any service logging.
            XmlConfigurator.Configure();
            ServiceBase.Run(new ServiceBase[] {new NetCimService()});
        }
    }
}
