/*
 * Declares the WCF contract for listing, fetching, adding, updating and deleting virtual operating
 * systems, with each operation faulting with WcfFaultMessage.
 */
namespace Velvenor.NetCim6.Common.VirtualOSManagement
{
	using System.Collections.Generic;
	using System.ServiceModel;

	[ServiceContract(Namespace = "http://vendor.example/netcim6/server")]
	public interface IVirtualOSManager
	{
		[OperationContract]
		[FaultContract(typeof(WcfFaultMessage))]
		ListResult<VirtualOS> ListVirtualOperatingSystems(VirtualOSFilter filter = null, IEnumerable<OrderDefinition<VirtualOSPropertyName>> orderDefinitions = null, int skip = 0, int take = 1000);

		[OperationContract]
		[FaultContract(typeof(WcfFaultMessage))]
		VirtualOS GetVirtualOS(int id);

		[OperationContract]
		[FaultContract(typeof(WcfFaultMessage))]
		int AddVirtualOS(VirtualOSAttributes attributes);

		/// <summary>
		/// versions and overrideVersionFrom default to null, so a call may pass only the ID and the
		/// attributes. overrideVersionFrom is an int?, so null stays distinct from every version
		/// number, including 0.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WcfFaultMessage))]
		bool UpdateVirtualOS(int id, VirtualOSAttributes attributes, IEnumerable<VirtualOSVersionAttributes> versions = null, int? overrideVersionFrom = null);

		[OperationContract]
		[FaultContract(typeof(WcfFaultMessage))]
		void DeleteVirtualOS(int id);
	}
}
