/*
 * Declares the WCF contract with one operation, which returns the server's runtime data and may
 * fault with WcfFaultMessage.
 */
namespace Velvenor.NetCim6.Common.ServerRuntimeManagement
{
	using System.ServiceModel;

	[ServiceContract(Namespace = "http://vendor.example/netcim6/server")]
	public interface IServerRuntimeManager
	{
		[OperationContract]
		[FaultContract(typeof(WcfFaultMessage))]
		RuntimeData GetRuntimeData();
	}
}
