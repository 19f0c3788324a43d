using System.ServiceProcess;
using log4net.Config;

namespace Velvenor.NetCim6.Pxe
{
    internal static class Program
    {
        internal static void Main()
        {
            // Configure logging before the service is built so its constructor messages are
            // written.
            XmlConfigurator.Configure();
            ServiceBase.Run(new ServiceBase[] {new PxeService()});
        }
    }
}
