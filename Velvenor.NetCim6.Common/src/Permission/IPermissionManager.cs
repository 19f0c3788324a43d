/*
 * Declares the WCF contract for access control. It returns the caller's roles and permission
 * profile, manages permission profiles, and looks up accounts by name, by SID or by search text.
 * GetRolesForUser and GetUserPermissionProfile take no user argument, so the user is not passed in
 * by the caller. Role flags, account and context kinds, and the sortable profile properties
 * complete the types.
 */
namespace Velvenor.NetCim6.Common.Permission
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using System.ServiceModel;

	[ServiceContract(Namespace = "http://vendor.example/netcim6/server")]
	public interface IPermissionManager
	{
		[OperationContract]
		[FaultContract(typeof(WcfFaultMessage))]
		Role GetRolesForUser();

		[OperationContract]
		[FaultContract(typeof(WcfFaultMessage))]
		ListResult<PermissionProfile> ListPermissionProfiles(PermissionProfileFilter filter = null, IEnumerable<OrderDefinition<PermissionProfilePropertyName>> orderDefinitions = null, int skip = 0, int take = 1000);

		[OperationContract]
		[FaultContract(typeof(WcfFaultMessage))]
		PermissionProfile GetPermissionProfile(int id);

		[OperationContract]
		[FaultContract(typeof(WcfFaultMessage))]
		int AddPermissionProfile(PermissionProfileAttributes attributes);
		
		[OperationContract]
		[FaultContract(typeof(WcfFaultMessage))]
		bool UpdatePermissionProfile(int id, PermissionProfileAttributes attributes);

		[OperationContract]
		[FaultContract(typeof(WcfFaultMessage))]
		void DeletePermissionProfile(int id);

		[OperationContract]
		[FaultContract(typeof(WcfFaultMessage))]
		Account CheckAccountName(string accountName);

		[OperationContract]
		[FaultContract(typeof(WcfFaultMessage))]
		Account FindAccountBySid(string sid);

		[OperationContract]
		[FaultContract(typeof(WcfFaultMessage))]
		ICollection<Account> FindAccounts(string searchValue, int resultLimit);

		[OperationContract]
		[FaultContract(typeof(WcfFaultMessage))]
		UserPermissionProfile GetUserPermissionProfile();
	}

	/// <summary>
	/// This is a read-only view of a profile. It gives the SID the profile applies to, its role
	/// flags, and a set of host group IDs alongside a flag for access to all host groups.
	/// </summary>
	public interface IPermissionProfileAttributes
	{
		string SID { get; }
		Role Roles { get; }
		IEnumerable<int> HostGroupIDs { get; }
		bool HasAccessToAllHostGroups { get; }
	}

	/// <summary>
	/// These are flag bits, so one profile can hold several roles. For example, Administrator |
	/// ContentServer is 0x05, and NoRole (0) is the empty set.
	/// </summary>
	[DataContract]
	[Flags]
	public enum Role
	{
		[EnumMember]
		NoRole = 0x00,
		[EnumMember]
		Administrator = 0x01,
		[EnumMember]
		User = 0x02,
		[EnumMember]
		ContentServer = 0x04,
		[EnumMember]
		PxeServer = 0x08,
		[EnumMember]
		OsdHandler = 0x10,
	}

	[DataContract]
	public enum AccountType
	{
		[EnumMember]
		User,
		[EnumMember]
		Group,
		[EnumMember]
		System,
		[EnumMember]
		Computer,
	}

	[DataContract]
	public enum ContextType
	{
		[EnumMember]
		Machine,
		[EnumMember]
		Domain,
	}

	/// <summary>
	/// Sortable properties; the names are entity properties.
	/// </summary>
	[DataContract]
	public enum PermissionProfilePropertyName
	{
		[EnumMember]
		ID,
		[EnumMember]
		SID,
	}
}
