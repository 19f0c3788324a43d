/*
 * Defines serializable value types for host group broadcast addresses, host group filters and
 * deployment sequence assignments, each compared by value. HostGroupBroadcastAddress adds identity
 * and owner fields to the inherited address and enabled pair, and its Equals and GetHashCode cover
 * both sets of fields. The two filter classes hold optional criteria, reset them all in Clear and
 * report themselves valid once any criterion is set. DeploymentSequenceAssignment carries host
 * naming and data partition settings and, through IValidatableObject, checks that the drive letter
 * and the partition size are given together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using System.Net;

namespace Velvenor.NetCim6.Common.HostGroupManagement
{
	/// <summary>
	/// Adds ID, CreationTime, the owning HostGroupID and the UserDefined flag to the inherited
	/// BroadcastAddress and Enabled pair.
	/// </summary>
	[DataContract]
	public class HostGroupBroadcastAddress: HostGroupBroadcastAddressAttributes
	{
		[DataMember]
		public int ID { get; set; }

		[DataMember]
		public DateTime CreationTime { get; set; }

		[DataMember]
		public int HostGroupID { get; set; }

		[DataMember]
		public bool UserDefined { get; set; }

		/// <summary>
		/// The GetType check means an instance of a further subclass never equals a plain
		/// HostGroupBroadcastAddress, even when all its fields match. IPAddress.Equals compares the
		/// address value, not the reference.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			HostGroupBroadcastAddress other = obj as HostGroupBroadcastAddress;
			if (other == null)
				return false;
			// The attributes class declares no Equals, so its fields are compared here directly.
			if ((other.GetType() == this.GetType()) &&
				(other.ID == this.ID) &&
				(other.CreationTime == this.CreationTime) &&
				(other.HostGroupID == this.HostGroupID) &&
				(other.BroadcastAddress.Equals(this.BroadcastAddress)) &&
				(other.Enabled == this.Enabled) &&
				(other.UserDefined == this.UserDefined)
			)
				return true;
			return false;
		}

		/// <summary>
		/// XORs the same seven values that Equals compares, so objects that are equal always give
		/// equal hashes.
		/// </summary>
		public override int GetHashCode()
		{
			// GetHashCode throws when BroadcastAddress is null.
			return this.GetType().GetHashCode() ^
				this.ID.GetHashCode() ^
				this.CreationTime.GetHashCode() ^ 
				this.BroadcastAddress.GetHashCode() ^
				this.HostGroupID.GetHashCode() ^
				this.Enabled.GetHashCode() ^
				this.UserDefined.GetHashCode();
		}
	}

	/// <summary>
	/// KnownType lets DataContractSerializer read a HostGroupBroadcastAddress wherever this base
	/// type is declared.
	/// </summary>
	[DataContract]
	[KnownType(typeof(HostGroupBroadcastAddress))]
	public class HostGroupBroadcastAddressAttributes: IHostGroupBroadcastAddressAttributes
	{
		/// <summary>
		/// Required fails when the address is null and reports the key InvalidAddress as its
		/// message.
		/// </summary>
		[Required(ErrorMessage = ("InvalidAddress"))]
		[DataMember]
		public IPAddress BroadcastAddress { get; set; }
		[DataMember]
		public bool Enabled { get; set; }
	}

	/// <summary>
	/// A null property, or an empty HostGroupIDs list, leaves that criterion unset.
	/// </summary>
	public class HostGroupBroadcastAddressFilter : AbstractFilter
	{
		[DataMember]
		public List<int> HostGroupIDs { get; set; }
		[DataMember]
		public bool? Enabled { get; set; }
		[DataMember]
		public bool? UserDefined { get; set; }

		public override void Clear()
		{
			this.HostGroupIDs = null;
			this.Enabled = null;
			this.UserDefined = null;
		}

		/// <summary>
		/// An empty list does not count as set, so a filter whose only criterion is HostGroupIDs =
		/// [] is reported invalid.
		/// </summary>
		protected override bool CheckIsValid()
		{
			if (this.HostGroupIDs != null && this.HostGroupIDs.Any() ||
				this.Enabled != null ||
				this.UserDefined != null)
				return true;
			return false;
		}
	}

	[DataContract]
	public class HostGroupFilter : AbstractFilter
	{
		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public HostGroupState? HostGroupState { get; set; }

		[DataMember]
		public int? DeploymentSequenceID { get; set; }

		[DataMember]
		public int? ContentServerID { get; set; }

		public override void Clear()
		{
			this.Name = null;
			this.HostGroupState = null;
			this.DeploymentSequenceID = null;
			this.ContentServerID = null;
		}

		/// <summary>
		/// string.Compare returns 0 for two nulls, so an unset Name matches an unset Name. A lifted
		/// == on nullables is true when both are unset and false when only one is.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			HostGroupFilter tmp = obj as HostGroupFilter;
			if (tmp == null)
				return false;
			if (string.Compare(tmp.Name, this.Name) == 0 &&
					tmp.HostGroupState == this.HostGroupState &&
					tmp.DeploymentSequenceID == this.DeploymentSequenceID &&
					tmp.ContentServerID == this.ContentServerID
					)
				return true;
			return false;
		}

		/// <summary>
		/// Nullable GetHashCode returns 0 when no value is set, so unset criteria add nothing to
		/// the XOR.
		/// </summary>
		public override int GetHashCode()
		{
			return (this.Name != null ? this.Name.GetHashCode() : 0) ^ 
					this.HostGroupState.GetHashCode() ^
					this.DeploymentSequenceID.GetHashCode() ^
					this.ContentServerID.GetHashCode();
		}

		protected override bool CheckIsValid()
		{
			// Only null counts as unset, so Name = "" alone makes the filter valid.
			if (this.Name != null ||
				this.HostGroupState != null ||
				this.DeploymentSequenceID != null ||
				this.ContentServerID != null)
				return true;
			return false;
		}
	}

	/// <summary>
	/// Both of the data partition fields are optional but must be given together, which Validate
	/// enforces.
	/// </summary>
	[DataContract]
	public class DeploymentSequenceAssignment : IValidatableObject
	{
		[DataMember]
		public int DeploymentSequenceID { get; set; }

		[DataMember]
		public bool AutoRecoveryEnabled { get; set; }

		[DataMember]
		public string HostNamePrefix { get; set; }

		[DataMember]
		public string HostNameSuffix { get; set; }

		[DataMember]
		public char? DataPartitionDriveLetter { get; set; }

		[DataMember]
		public int? DataPartitionSize { get; set; }

		/// <summary>
		/// Nullable Equals is true when both sides are unset. string.Compare is culture-sensitive
		/// and case-sensitive.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			DeploymentSequenceAssignment other = obj as DeploymentSequenceAssignment;
			if (other == null)
				return false;
			if (other.DeploymentSequenceID == this.DeploymentSequenceID &&
					other.AutoRecoveryEnabled == this.AutoRecoveryEnabled &&
					string.Compare(other.HostNamePrefix, this.HostNamePrefix) == 0 &&
					string.Compare(other.HostNameSuffix, this.HostNameSuffix) == 0 &&
					other.DataPartitionDriveLetter.Equals(this.DataPartitionDriveLetter) &&
					other.DataPartitionSize.Equals(this.DataPartitionSize)
					)
				return true;
			return false;
		}

		public override int GetHashCode()
		{
			return this.DeploymentSequenceID.GetHashCode() ^
				this.AutoRecoveryEnabled.GetHashCode() ^
				(this.HostNamePrefix != null ? this.HostNamePrefix.GetHashCode() : 0) ^
				(this.HostNameSuffix != null ? this.HostNameSuffix.GetHashCode() : 0) ^
				this.DataPartitionDriveLetter.GetHashCode() ^
				this.DataPartitionSize.GetHashCode();
		}

		/// <summary>
		/// Collects every error rather than stopping at the first one. For example, letter ' ' with
		/// no size gives InvalidDataPartitionDriveLetter and DataPartitionSizeIsMissing. Size 100
		/// with no letter gives DataPartitionDriveLetterIsMissing. Leaving both unset gives no
		/// errors.
		/// </summary>
		public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
		{
			List<ValidationResult> errorResults = new List<ValidationResult>();
			if (this.DataPartitionDriveLetter != null)
			{
				// Only the space character is rejected here, and other letters pass.
				if (this.DataPartitionDriveLetter.Value == ' ')
					errorResults.Add(new ValidationResult("InvalidDataPartitionDriveLetter"));
				if (this.DataPartitionSize == null)
					errorResults.Add(new ValidationResult("DataPartitionSizeIsMissing"));
			}
			if (this.DataPartitionSize != null)
			{
				if (this.DataPartitionDriveLetter == null)
					errorResults.Add(new ValidationResult("DataPartitionDriveLetterIsMissing"));
			}
			return errorResults;
		}
	}
}
