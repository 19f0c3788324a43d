/*
 * Declares the WCF contract for listing, fetching, adding, updating and deleting system actions,
 * with Name as the only sortable property.
 */
namespace Velvenor.NetCim6.Common.SystemActionManagement
{
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using System.ServiceModel;

	[ServiceContract(Namespace = "http://vendor.example/netcim6/server")]
	public interface ISystemActionManager
	{
		[OperationContract]
		[FaultContract(typeof(WcfFaultMessage))]
		ListResult<SystemAction> ListSystemActions(SystemActionFilter filter = null, IEnumerable<OrderDefinition<SystemActionPropertyName>> orderDefinitions = null, int skip = 0, int take = 1000);

		[OperationContract]
		[FaultContract(typeof(WcfFaultMessage))]
		SystemAction GetSystemAction(int id);

		/// <summary>
		/// packageID defaults to null, so a caller may add an action without naming a package.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WcfFaultMessage))]
		int AddSystemAction(SystemActionAttributes attributes, string packageID = null);

		[OperationContract]
		[FaultContract(typeof(WcfFaultMessage))]
		bool UpdateSystemAction(int id, SystemActionAttributes attributes);

		/// <summary>
		/// Deletes any number of actions in one call, and params lets local callers write the IDs
		/// inline.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WcfFaultMessage))]
		void DeleteSystemActions(params int[] ids);
	}
	
	[DataContract]
	public enum SystemActionPropertyName
	{
		[EnumMember]
		Name,
	}
}
