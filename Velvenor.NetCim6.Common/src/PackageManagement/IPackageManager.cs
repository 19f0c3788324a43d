/*
 * Declares the WCF contract for packages. It lists them with paging, creates one and returns its
 * string ID, looks up a source path, updates and fetches packages, summarizes a revision's
 * resources, and runs cleanup. Supporting types describe resource kinds, summary distribution
 * states and sortable properties. IResourceReader lists the resources under a path.
 */
namespace Velvenor.NetCim6.Common.PackageManagement
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using System.ServiceModel;

	[ServiceContract(Namespace = "http://vendor.example/netcim6/server")]
	public interface IPackageManager
	{
		[OperationContract]
		[FaultContract(typeof(WcfFaultMessage))]
		ListResult<Package> ListPackages(PackageFilter filter = null, IEnumerable<OrderDefinition<PackagePropertyName>> orderDefinitions = null, int skip = 0, int take = 1000);

		[OperationContract]
		[FaultContract(typeof(WcfFaultMessage))]
		string CreatePackage();

		[OperationContract]
		[FaultContract(typeof(WcfFaultMessage))]
		string GetPackageSourcePath(string packageID);

		/// <summary>
		/// params lets a local caller write the IDs inline. Over WCF, the argument still travels as
		/// one string array.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WcfFaultMessage))]
		IEnumerable<Package> UpdatePackages(params string[] packageIDs);

		[OperationContract]
		[FaultContract(typeof(WcfFaultMessage))]
		Package GetPackage(string packageID);

		[OperationContract]
		[FaultContract(typeof(WcfFaultMessage))]
		ResourceSummary GetPackageResourceSummary(string packageID, int revision);

		[OperationContract]
		[FaultContract(typeof(WcfFaultMessage))]
		int CleanupPackages();
	}

	[Serializable]
	[DataContract]
	public enum ResourceType
	{
		[EnumMember]
		File,
		[EnumMember]
		Directory,
	}

	/// <summary>
	/// This interface has no ServiceContract attribute, so it is a plain .NET interface and is not
	/// exposed as a service.
	/// </summary>
	public interface IResourceReader
	{
		IList<ResourceInfo> GetResources(string path);
	}

	/// <summary>
	/// Unlike PackageDistributionState, this enum has a None member at 0 for the empty set.
	/// Distributing | Failed is 0x0A.
	/// </summary>
	[DataContract]
	[Flags]
	public enum PackageDistributionSummaryState
	{
		[EnumMember]
		None = 0x0,
		[EnumMember]
		NotAssigned = 0x1,
		[EnumMember]
		Distributing = 0x2,
		[EnumMember]
		Distributed = 0x4,
		[EnumMember]
		Failed = 0x8,
	}

	/// <summary>
	/// Sortable properties; the names are entity properties.
	/// </summary>
	[DataContract]
	public enum PackagePropertyName
	{
		[EnumMember]
		ID,
		[EnumMember]
		Revision,
		[EnumMember]
		RevisionTime,
		[EnumMember]
		EntityID,
		[EnumMember]
		EntityType,
		[EnumMember]
		EntityName,
	}
}
