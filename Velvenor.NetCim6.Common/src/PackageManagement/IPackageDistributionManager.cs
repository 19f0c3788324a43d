/*
 * Declares the WCF contract for packages distributed to content servers. It lists distributions,
 * starts or cancels them by ID, changes one record's state, and adds records for a content server
 * or deletes them by ID. The state, property-name and entity-kind enums carry the values that
 * these operations exchange.
 */
namespace Velvenor.NetCim6.Common.PackageManagement
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using System.ServiceModel;

	[ServiceContract(Namespace = "http://vendor.example/netcim6/server")]
	public interface IPackageDistributionManager
	{
		[OperationContract]
		[FaultContract(typeof(WcfFaultMessage))]
		ListResult<DistributedPackage> ListDistributedPackages(DistributedPackageFilter filter = null, IEnumerable<OrderDefinition<DistributedPackagePropertyName>> orderDefinitions = null, int skip = 0, int take = 1000);

		[OperationContract]
		[FaultContract(typeof(WcfFaultMessage))]
		void Distribute(params int[] distributedPackageIDs);

		[OperationContract]
		[FaultContract(typeof(WcfFaultMessage))]
		void Cancel(params int[] distributedPackageIDs);

		/// <summary>
		/// The caller passes a requiredState alongside newState, so it names both the expected
		/// state and the target state. The errorMessage parameter is optional.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WcfFaultMessage))]
		bool UpdateDistributedPackageState(int distributedPackageID, PackageDistributionState requiredState, PackageDistributionState newState, string errorMessage = null);

		[OperationContract]
		[FaultContract(typeof(WcfFaultMessage))]
		bool AddDistributedPackages(string contentServerName, IEnumerable<string> packageIDs);

		[OperationContract]
		[FaultContract(typeof(WcfFaultMessage))]
		bool DeleteDistributedPackages(IEnumerable<int> ids);
	}

	/// <summary>
	/// These are flag bits from 0x01 to 0x100, so states can be combined and tested with bit masks.
	/// For example, Failed | Canceled is 0x30.
	/// </summary>
	[DataContract]
	[Flags]
	public enum PackageDistributionState
	{
		[EnumMember]
		Allocated = 0x01,
		[EnumMember]
		Sequenced = 0x02,
		[EnumMember]
		Distributing = 0x04,
		[EnumMember]
		Distributed = 0x08,
		[EnumMember]
		Failed = 0x10, 
		[EnumMember]
		Canceled = 0x20,
		/// <summary>
		/// Canceling has no EnumMember and shares 0x20 with Canceled, so the two are the same value
		/// at run time and a check for one always matches the other.
		/// </summary>
		Canceling = Canceled,
		[EnumMember]
		Forced = 0x40,
		[EnumMember]
		DistributingForced = 0x80,
		[EnumMember]
		Postponed = 0x100,
	}

	[DataContract]
	public enum DistributedPackagePropertyName
	{
		[EnumMember]
		ContentServerName,
		[EnumMember]
		EntityName,
		[EnumMember]
		EntityType,
	}

	/// <summary>
	/// These are flag bits, so a filter can name several kinds at once. For example, VirtualOS |
	/// BootImage is 0x12.
	/// </summary>
	[DataContract]
	[Flags]
	public enum EntityType
	{
		[EnumMember]
		Unknown = 0x01,
		[EnumMember]
		VirtualOS = 0x02,
		[EnumMember]
		DeploymentAction = 0x04,
		[EnumMember]
		DriverCollection = 0x08,
		[EnumMember]
		BootImage = 0x10,
		[EnumMember]
		SystemAction = 0x20,
	}
}
