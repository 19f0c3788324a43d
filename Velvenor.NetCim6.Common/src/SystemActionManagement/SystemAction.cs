/*
 * Contract types for system actions. SystemActionAttributes holds the client-editable fields
 * checked by data annotations, SystemAction adds the values the service assigns, and
 * SystemActionFilter narrows a list query.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Velvenor.NetCim6.Common.PackageManagement;

namespace Velvenor.NetCim6.Common.SystemActionManagement
{
    /// <summary>
    /// The validation messages are ErrorCode constant names, as for deployment actions.
    /// </summary>
    [DataContract]
    [KnownType(typeof(SystemAction))]
    public class SystemActionAttributes : ISystemActionAttributes
    {
        /// <summary>
        /// Required rejects null, empty and whitespace-only names. Both attributes report the same
        /// error code, so a client can't tell a missing name from one that is too long.
        /// </summary>
        [Required(ErrorMessage = ErrorCode.InvalidSystemActionName)]
        [StringLength(ValidationConstants.TextLength255, ErrorMessage = ErrorCode.InvalidSystemActionName)]
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// There is no Required here, so a null description passes and only its length is checked.
        /// </summary>
        [StringLength(ValidationConstants.TextLength4000, ErrorMessage = ErrorCode.InvalidDescription)]
        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public bool RebootAfterExecution { get; set; }

        /// <summary>
        /// Only presence is checked; the code block's content and length are not validated here.
        /// </summary>
        [Required(ErrorMessage = ErrorCode.InvalidSystemActionPowerShellCodeBlock)]
        [DataMember]
        public string PowerShellCodeBlock { get; set; }
    }

    /// <summary>
    /// A stored system action: the attributes plus the values the service assigns.
    /// </summary>
    [DataContract]
    public class SystemAction : SystemActionAttributes, INamingContainer
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public Package Package { get; set; }

        [DataMember]
        public DateTime CreationTime { get; set; }

        [DataMember]
        public PackageDistributionSummaryState PackageDistributionState { get; set; }
    }

    /// <summary>
    /// Search criteria; a property left null places no restriction.
    /// </summary>
    [DataContract]
    public class SystemActionFilter : AbstractFilter
    {
        [DataMember]
        public int? ID { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string PackageID { get; set; }

        [DataMember]
        public PackageDistributionSummaryState? PackageDistributionState { get; set; }

        public override void Clear()
        {
            ID = null;
            Name = null;
            PackageID = null;
            PackageDistributionState = null;
        }

        /// <summary>
        /// Valid only when at least one criterion is set. A fresh or cleared filter, with all four
        /// properties null, counts as invalid.
        /// </summary>
        protected override bool CheckIsValid()
        {
            return ID != null || Name != null || PackageID != null || PackageDistributionState != null;
        }
    }
}
