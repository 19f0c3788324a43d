using System.ServiceModel;
using Velvenor.NetCim6.ContentServer.Common.HostPushManagement;

namespace Velvenor.NetCim6.ContentServer.Common
{
    /// <summary>
    /// Defines the interface for the ContentServer.
    /// </summary>
    [ServiceContract]
    public interface IContentServer : IHostPushHandler
    {
        /// <summary>
        /// Refreshes the ContentServer.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        void Refresh();
    }
}
