/*
 * Defines serializable types for host jobs: a filter over jobs, an abstract job configuration with
 * deployment and rapid recovery kinds, and the HostJob record. Configurations are validated
 * through IValidatableObject. RapidRecoveryJobConfig first collects the host-list errors from
 * HostJobConfig.Validate and then appends its own checks on the sequence list. Every type compares
 * by value: collections are compared in order with SequenceEqual and hashed by XOR of their
 * elements, so equal objects hash equally. KnownType on HostJobConfig lets DataContractSerializer
 * carry either concrete configuration wherever the abstract type is declared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace Velvenor.NetCim6.Common.HostJobManagement
{
	/// <summary>
	/// Each null property leaves that criterion unset. Clear, Equals, GetHashCode and CheckIsValid
	/// each walk the same eleven properties, so a property added here must be added to all four.
	/// </summary>
	[DataContract]
	public class HostJobFilter: AbstractFilter
	{
		[DataMember]
		public string Name { get; set; }
		[DataMember]
		public HostJobType? Type { get; set; }
		public Nullable<bool> WakeOnLanEnabled { get; set; }
		public Nullable<bool> PushedToHost { get; set; }
		[DataMember]
		public int? HostID { get; set; }
		[DataMember]
		public string HostName { get; set; }
		[DataMember]
		public HostJobState? State { get; set; }
		[DataMember]
		public DateTime? AvailableTimeFrom { get; set; }
		[DataMember]
		public DateTime? AvailableTimeTo { get; set; }
		[DataMember]
		public DateTime? CreationTimeFrom { get; set; }
		[DataMember]
		public DateTime? CreationTimeTo { get; set; }

		public override void Clear()
		{
			this.Name = null;
			this.Type = null;
			this.WakeOnLanEnabled = null;
			this.PushedToHost = null;
			this.HostID = null;
			this.HostName = null;
			this.State = null;
			this.AvailableTimeFrom = null;
			this.AvailableTimeTo = null;
			this.CreationTimeFrom = null;
			this.CreationTimeTo = null;
		}

		/// <summary>
		/// Both strings go through string.Compare, so two null names match. Each nullable pair is
		/// equal when both are unset or both hold the same value.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			HostJobFilter tmp = obj as HostJobFilter;
			if (tmp == null)
				return false;
			if (string.Compare(tmp.Name, this.Name) == 0 &&
					tmp.Type == this.Type &&
					tmp.WakeOnLanEnabled == this.WakeOnLanEnabled &&
					tmp.PushedToHost == this.PushedToHost &&
					tmp.HostID == this.HostID &&
					string.Compare(tmp.HostName, this.HostName) == 0 &&
					tmp.State == this.State &&
					tmp.AvailableTimeFrom == this.AvailableTimeFrom &&
					tmp.AvailableTimeTo == this.AvailableTimeTo &&
					tmp.CreationTimeFrom == this.CreationTimeFrom &&
					tmp.CreationTimeTo == this.CreationTimeTo
			)
				return true;
			return false;
		}

		/// <summary>
		/// Unset nullables and null strings contribute 0 to the XOR.
		/// </summary>
		public override int GetHashCode()
		{
			return (this.Name != null ? this.Name.GetHashCode() : 0) ^ 
						this.Type.GetHashCode() ^ 
						this.WakeOnLanEnabled.GetHashCode() ^
						this.PushedToHost.GetHashCode() ^
						this.HostID.GetHashCode() ^
						(this.HostName != null ? this.HostName.GetHashCode() : 0) ^
						this.State.GetHashCode() ^
						this.AvailableTimeFrom.GetHashCode() ^
						this.AvailableTimeTo.GetHashCode() ^
						this.CreationTimeFrom.GetHashCode() ^
						this.CreationTimeTo.GetHashCode();
		}

		protected override bool CheckIsValid()
		{
			// The filter is valid once any one of the eleven criteria is non-null. An empty Name
			// or HostName still counts as set.
			if (this.Name != null ||
				this.Type != null ||
				this.WakeOnLanEnabled != null ||
				this.PushedToHost != null ||
				this.HostID != null ||
				this.HostName != null ||
				this.State != null ||
				this.AvailableTimeFrom != null ||
				this.AvailableTimeTo != null ||
				this.CreationTimeFrom != null ||
				this.CreationTimeTo != null)
				return true;
			return false;
		}
	}

	/// <summary>
	/// Listing IValidatableObject again makes interface calls on this type reach this class's
	/// Validate, not the non-virtual one in HostJobConfig.
	/// </summary>
	[DataContract]
	public class RapidRecoveryJobConfig : HostJobConfig, IValidatableObject
	{
		[DataMember]
		public ICollection<int> DeploymentSequencesToRecover { get; set; }

		public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
		{
			// The base errors come first, so for example a config with no hosts and IDs [4,4]
			// reports NoHostsDefined and then DuplicateDeploymentSequence.
			List<ValidationResult> errorResults = base.Validate(validationContext).ToList();
			// check uniqueness of the elements
			if (this.DeploymentSequencesToRecover != null && this.DeploymentSequencesToRecover.Any())
			{
				// Duplicates show up as a smaller distinct count: for [4,4,7], Count is 3 and
				// Distinct().Count() is 2.
				if (this.DeploymentSequencesToRecover.Count() != this.DeploymentSequencesToRecover.Distinct().Count())
					errorResults.Add(new ValidationResult("DuplicateDeploymentSequence"));
				// This check is independent of the duplicate check, so [0,0] adds both errors. A
				// null or empty list adds neither.
				if (this.DeploymentSequencesToRecover.Any(id => id <= 0))
					errorResults.Add(new ValidationResult("InvalidDeploymentSequenceID"));
			}
			return errorResults;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			RapidRecoveryJobConfig otherConfig = obj as RapidRecoveryJobConfig;
			if (otherConfig == null)
				return false;
			// base.Equals compares Name, AvailableTime, the two flags and HostIDs. The sequence
			// lists must then be both null, or both non-null with the same elements in the same
			// order.
			if (base.Equals(otherConfig) &&
				((otherConfig.DeploymentSequencesToRecover == null && this.DeploymentSequencesToRecover == null) ||
				(otherConfig.DeploymentSequencesToRecover != null && this.DeploymentSequencesToRecover != null &&
				otherConfig.DeploymentSequencesToRecover.SequenceEqual(this.DeploymentSequencesToRecover))))
				return true;
			return false;
		}

		/// <summary>
		/// The XOR ignores order, and a repeated ID cancels out: [5,5] hashes like an empty or null
		/// list. Equal objects still get equal hashes.
		/// </summary>
		public override int GetHashCode()
		{
			int result = base.GetHashCode();
			if (this.DeploymentSequencesToRecover != null)
				foreach (int id in DeploymentSequencesToRecover)
					result = result ^ id.GetHashCode();
			return result;
		}
	}

	/// <summary>
	/// Declares no Validate of its own, so only the host-list checks of HostJobConfig apply.
	/// </summary>
	[DataContract]
	public class DeploymentJobConfig : HostJobConfig
	{
		[DataMember]
		public bool Rebuild { get; set; }
		[DataMember]
		public bool MulticastEnabled { get; set; }

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			DeploymentJobConfig otherConfig = obj as DeploymentJobConfig;
			if (otherConfig == null)
				return false;
			if (base.Equals(otherConfig) &&
				otherConfig.Rebuild == this.Rebuild &&
				otherConfig.MulticastEnabled == this.MulticastEnabled)
				return true;
			return false;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode() ^ this.Rebuild.GetHashCode() ^ this.MulticastEnabled.GetHashCode();
		}
	}

	/// <summary>
	/// Carries the fields of both configuration kinds in one type, together with the job's ID,
	/// host, state and creation time.
	/// </summary>
	[DataContract]
	public class HostJob
	{
		[DataMember]
		public int ID { get; set; }
		[DataMember]
		public int HostID { get; set; }
		[DataMember]
		public string HostName { get; set; }
		[DataMember]
		public string Name { get; set; }
		[DataMember]
		public HostJobType Type { get; set; }
		[DataMember]
		public bool WakeOnLanEnabled { get; set; }
		[DataMember]
		public bool PushedToHost { get; set; }
		[DataMember]
		public bool MulticastEnabled { get; set; }
		[DataMember]
		public bool Rebuild { get; set; }
		[DataMember]
		public bool Shutdown { get; set; }
		[DataMember]
		public DateTime AvailableTime { get; set; }
		[DataMember]
		public HostJobState State { get; set; }
		[DataMember]
		public ICollection<int> DeploymentSequencesToRecover { get; set; }
		[DataMember]
		public DateTime CreationTime { get; set; }

		/// <summary>
		/// Compares every field. DeploymentSequencesToRecover must be null on both sides, or hold
		/// the same IDs in the same order.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			HostJob tmp = obj as HostJob;
			if (tmp == null)
				return false;
			if ((tmp.ID == this.ID) &&
				(tmp.HostID == this.HostID) &&
				(string.Compare(tmp.HostName, this.HostName) == 0) &&
				(string.Compare(tmp.Name, this.Name) == 0) &&
				(tmp.Type == this.Type) &&
				(tmp.WakeOnLanEnabled == this.WakeOnLanEnabled) &&
				(tmp.PushedToHost == this.PushedToHost) &&
				(tmp.MulticastEnabled == this.MulticastEnabled) &&
				(tmp.Shutdown == this.Shutdown) &&
				(tmp.Rebuild == this.Rebuild) &&
				(tmp.AvailableTime == this.AvailableTime) &&
				(tmp.State == this.State) &&
				((tmp.DeploymentSequencesToRecover == null && this.DeploymentSequencesToRecover == null) ||
				(tmp.DeploymentSequencesToRecover != null && this.DeploymentSequencesToRecover != null &&
				tmp.DeploymentSequencesToRecover.SequenceEqual(this.DeploymentSequencesToRecover))) &&
				(tmp.CreationTime == this.CreationTime))
				return true;
			return false;
		}

		public override int GetHashCode()
		{
			int result = this.ID.GetHashCode() ^
				this.HostID.GetHashCode() ^
				(this.HostName != null ? this.HostName.GetHashCode() : 0) ^
				(this.Name != null ? this.Name.GetHashCode() : 0) ^
				this.Type.GetHashCode() ^
				this.WakeOnLanEnabled.GetHashCode() ^
				this.PushedToHost.GetHashCode() ^
				this.MulticastEnabled.GetHashCode() ^
				this.Shutdown.GetHashCode() ^
				this.Rebuild.GetHashCode() ^
				this.AvailableTime.GetHashCode() ^ 
				this.State.GetHashCode() ^
				this.CreationTime.GetHashCode();
			// Folds the sequence IDs in by XOR after the scalar fields, so their order does not
			// change the hash.
			if (this.DeploymentSequencesToRecover != null)
				foreach (int id in DeploymentSequencesToRecover)
					result = result ^ id.GetHashCode();
			return result;
		}
	}

	/// <summary>
	/// KnownType lets a field declared as HostJobConfig carry either a DeploymentJobConfig or a
	/// RapidRecoveryJobConfig through DataContractSerializer.
	/// </summary>
	[KnownType(typeof(DeploymentJobConfig))]
	[KnownType(typeof(RapidRecoveryJobConfig))]
	[DataContract]
	public abstract class HostJobConfig : IValidatableObject
	{
		[DataMember]
		public IEnumerable<int> HostIDs { get; set; }
		/// <summary>
		/// Required rejects null, empty and whitespace-only names, and StringLength rejects names
		/// over 255 characters. Both report the same key.
		/// </summary>
		[Required(ErrorMessage = "InvalidHostJobName")]
		[StringLength(255, ErrorMessage = "InvalidHostJobName")]
		[DataMember]
		public string Name { get; set; }
		[DataMember]
		public DateTime AvailableTime { get; set; }
		[DataMember]
		public bool WakeOnLanEnabled { get; set; }
		[DataMember]
		public bool Shutdown { get; set; }

		/// <summary>
		/// Reports at most one host-list error: NoHostsDefined for a null or empty list, otherwise
		/// InvalidHostID when any ID is zero or negative. For example, [3,-1] gives InvalidHostID.
		/// Name is checked by its attributes, not here.
		/// </summary>
		public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
		{
			List<ValidationResult> errorResults = new List<ValidationResult>();
			// HostIDs is an IEnumerable, so Count() and then Any() each enumerate it again.
			if (this.HostIDs == null || this.HostIDs.Count() == 0)
			{
				errorResults.Add(new ValidationResult("NoHostsDefined"));
			}
			else if (this.HostIDs.Any(x => x <= 0))
				errorResults.Add(new ValidationResult("InvalidHostID"));
			return errorResults;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			// Any HostJobConfig subtype passes this cast, so derived classes make their own type
			// check first and then call this method.
			HostJobConfig otherConfig = obj as HostJobConfig;
			if (otherConfig == null)
				return false;
			// DateTime.Equals compares ticks only and ignores Kind. HostIDs must be both null, or
			// hold equal IDs in the same order.
			if (string.Compare(otherConfig.Name, this.Name) == 0 &&
				otherConfig.AvailableTime.Equals(this.AvailableTime) &&
				otherConfig.WakeOnLanEnabled == this.WakeOnLanEnabled &&
				otherConfig.Shutdown == this.Shutdown &&
				((otherConfig.HostIDs == null && this.HostIDs == null) ||
				(otherConfig.HostIDs != null && this.HostIDs != null && otherConfig.HostIDs.SequenceEqual(this.HostIDs))))
				return true;
			return false;
		}

		/// <summary>
		/// The HostIDs are XORed in one by one, so their order does not affect the hash, and a pair
		/// of equal IDs cancels out.
		/// </summary>
		public override int GetHashCode()
		{
			int result = (this.Name != null ? this.Name.GetHashCode() : 0) ^
				this.AvailableTime.GetHashCode() ^
				this.WakeOnLanEnabled.GetHashCode() ^
				this.Shutdown.GetHashCode();

			if (this.HostIDs != null)
				foreach (int hostID in HostIDs)
					result = result ^ hostID.GetHashCode();
			return result;
		}
	}
}
