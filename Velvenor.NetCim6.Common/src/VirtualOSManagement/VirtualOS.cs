/*
 * Contract types for virtual operating systems. The Attributes classes hold client-editable fields
 * checked by data annotations, VirtualOS and VirtualOSVersion add the values the service assigns,
 * VirtualOSFilter narrows a list query, and VirtualOSPropertyName picks the property a list is
 * sorted on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Velvenor.NetCim6.Common.PackageManagement;

namespace Velvenor.NetCim6.Common.VirtualOSManagement
{
    /// <summary>
    /// Editable fields of a virtual OS. KnownType lets a VirtualOS travel where this base type is
    /// declared.
    /// </summary>
    [DataContract]
    [KnownType(typeof(VirtualOS))]
    public class VirtualOSAttributes
    {
        /// <summary>
        /// Both the presence and the length failure report InvalidVirtualOSName.
        /// </summary>
        [Required(ErrorMessage = ErrorCode.InvalidVirtualOSName)]
        [StringLength(ValidationConstants.TextLength255, ErrorMessage = ErrorCode.InvalidVirtualOSName)]
        [DataMember]
        public string Name { get; set; }

        [StringLength(ValidationConstants.TextLength4000, ErrorMessage = ErrorCode.InvalidDescription)]
        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// Has no validation attribute, so the value is taken as sent.
        /// </summary>
        [DataMember]
        public OSVersion OSVersion { get; set; }

        [DataMember]
        public OSArchitecture OSArchitecture { get; set; }
    }

    /// <summary>
    /// A stored virtual OS with its package and its numbered versions.
    /// </summary>
    [DataContract]
    public class VirtualOS : VirtualOSAttributes, INamingContainer
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public Package Package { get; set; }

        [DataMember]
        public DateTime CreationTime { get; set; }

        [DataMember]
        public DateTime ModifiedTime { get; set; }

        [DataMember]
        public PackageDistributionSummaryState PackageDistributionState { get; set; }

        [DataMember]
        public ICollection<VirtualOSVersion> Versions { get; set; }
    }

    /// <summary>
    /// Editable fields of one version. The Version number has no validation attribute, so neither
    /// its range nor its uniqueness is checked here.
    /// </summary>
    [DataContract]
    [KnownType(typeof(VirtualOSVersion))]
    public class VirtualOSVersionAttributes
    {
        [DataMember]
        public int Version { get; set; }

        [StringLength(ValidationConstants.TextLength4000, ErrorMessage = ErrorCode.InvalidDescription)]
        [DataMember]
        public string Description { get; set; }
    }

    [DataContract]
    public class VirtualOSVersion : VirtualOSVersionAttributes
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public DateTime CreationTime { get; set; }

        [DataMember]
        public DateTime ModifiedTime { get; set; }
    }

    /// <summary>
    /// Search criteria; a property left null places no restriction.
    /// </summary>
    [DataContract]
    public class VirtualOSFilter : AbstractFilter
    {
        [DataMember]
        public int? ID { get; set; }

        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Nullable, unlike OSVersion on the entity, so that null can mean no restriction; a plain
        /// enum always holds a value.
        /// </summary>
        [DataMember]
        public OSVersion? OSVersion { get; set; }

        [DataMember]
        public OSArchitecture? OSArchitecture { get; set; }

        [DataMember]
        public PackageDistributionSummaryState? PackageDistributionState { get; set; }

        public override void Clear()
        {
            ID = null;
            Name = null;
            OSVersion = null;
            OSArchitecture = null;
            PackageDistributionState = null;
        }

        /// <summary>
        /// True only when at least one of the five criteria is set; a cleared filter is invalid.
        /// </summary>
        protected override bool CheckIsValid()
        {
            return ID != null || Name != null || OSVersion != null || OSArchitecture != null || PackageDistributionState != null;
        }
    }

    /// <summary>
    /// Sortable properties; the names are entity properties.
    /// </summary>
    [DataContract]
    public enum VirtualOSPropertyName
    {
        /// <summary>
        /// Used as the type argument of OrderDefinition to pick the sort property.
        /// </summary>
        [EnumMember]
        ID,

        [EnumMember]
        Name,

        [EnumMember]
        OSVersion,

        [EnumMember]
        OSArchitecture,
    }
}
