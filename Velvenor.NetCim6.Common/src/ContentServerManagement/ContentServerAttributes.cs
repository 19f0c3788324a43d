/*
 * Carries the editable description of a content server: an internal name and an external name,
 * each with its own SSL flag, plus a description and an optional BusinessTimeDefinition. The
 * DataAnnotations attributes use ErrorCode strings as their messages. KnownType lets a
 * ContentServer be serialized where this type is declared.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.ContentServerManagement
{
	[DataContract]
	[KnownType(typeof(ContentServer))]
	public class ContentServerAttributes : IContentServerAttributes
	{

		#region Properties

		/// <summary>
		/// InternalName must not be null, empty or whitespace, and it is limited to 255 characters.
		/// ExternalName below shares the 255 limit and the same message, but it may be null.
		/// </summary>
		[Required(ErrorMessage = "InvalidContentServerName")]
		[StringLength(255, ErrorMessage = "InvalidContentServerName")]
		[DataMember]
		public string InternalName { get; set; }

		[DataMember]
		public bool InternalSslEnabled { get; set; }

		[StringLength(255, ErrorMessage = "InvalidContentServerName")]
		[DataMember]
		public string ExternalName { get; set; }

		[DataMember]
		public bool ExternalSslEnabled { get; set; }

		[StringLength(4000, ErrorMessage = "InvalidDescription")]
		[DataMember]
		public string Description { get; set; }

		[DataMember]
		public BusinessTimeDefinition BusinessTimeDefinition { get; set; } 

		#endregion

		#region Object Handling

		// Equals()
		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			ContentServerAttributes otherAttributes = obj as ContentServerAttributes;
		    
			if (otherAttributes == null)
			{
				return false;
			}
			// BusinessTimeDefinition is compared null-aware: two nulls are equal. Otherwise the
			// other side's definition decides through BusinessTimeDefinition.Equals, which returns
			// false when this side's definition is null.
			return string.Compare(otherAttributes.InternalName, InternalName) == 0 &&
				otherAttributes.InternalSslEnabled == InternalSslEnabled &&
				string.Compare(otherAttributes.ExternalName, ExternalName) == 0 &&
				otherAttributes.ExternalSslEnabled == ExternalSslEnabled &&
				string.Compare(otherAttributes.Description, Description) == 0 &&
                ((otherAttributes.BusinessTimeDefinition != null && otherAttributes.BusinessTimeDefinition.Equals(BusinessTimeDefinition)) || (otherAttributes.BusinessTimeDefinition == null && BusinessTimeDefinition == null));
		}

		// GetHashCode()
		public override int GetHashCode()
		{
			// A null definition contributes 0, which matches the null-equals-null case in Equals.
			return (InternalName != null ? InternalName.GetHashCode() : 0) ^
				InternalSslEnabled.GetHashCode() ^
				(ExternalName != null ? ExternalName.GetHashCode() : 0) ^
				ExternalSslEnabled.GetHashCode() ^ 
				(Description != null ? Description.GetHashCode() : 0) ^
                (BusinessTimeDefinition != null ? BusinessTimeDefinition.GetHashCode() : 0);
		}

		#endregion

	}

}
