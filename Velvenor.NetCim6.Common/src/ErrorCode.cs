/*
 * Collects the string error codes of every management area as public constants, each value
 * spelling its own identifier, grouped under section comments. The DataAnnotations attributes on
 * the contract classes use literal copies of some of these strings as ErrorMessage values, so the
 * two must be kept identical by hand. Because these are const fields, referencing assemblies
 * compile the values into themselves, and a changed value reaches them only after they are
 * rebuilt.
 */
namespace Velvenor.NetCim6.Common
{
  /// <summary>
  /// Representation of all error codes which can be returned from CIM.
  /// </summary>
    public static class ErrorCode
    {

        // Generic
        //-------------------------------------------------------------------

        public const string InvalidVirtualOSVersionID = "InvalidVirtualOSVersionID";


        // DeploymentSequenceManagement
        //-------------------------------------------------------------------

        public const string InvalidDeploymentSequenceID = "InvalidDeploymentSequenceID";


        /// <summary>
        /// The generic section holds a single code. Deployment sequence codes begin here and
        /// continue in a second section with the same header further down, so search the whole
        /// class before adding one.
        /// </summary>
        public const string UnknownDeploymentSequenceID = "UnknownDeploymentSequenceID";


        // ContentServerManagement
        //-------------------------------------------------------------------

        public const string InvalidContentServerID = "InvalidContentServerID";


        public const string UnknownContentServerID = "UnknownContentServerID";


        /// <summary>
        /// This string is the message for both the Required rule and the 255-character limit on
        /// ContentServerAttributes.InternalName, and also for the 255 limit on ExternalName. It
        /// therefore does not say which field or which rule failed.
        /// </summary>
        public const string InvalidContentServerName = "InvalidContentServerName";


        /// <summary>
        /// This belongs to the first ContentServerManagement section; the business time codes form
        /// a second section with that header near the end.
        /// </summary>
        public const string DuplicateContentServerID = "DuplicateContentServerID";


        public const string InvalidContentServerAttributes = "InvalidContentServerAttributes";


        /// <summary>
        /// Refers to ContentServerAttributes.InternalName, the same field a ContentServerFilter can
        /// select by.
        /// </summary>
        public const string ContentServerInternalNameAlreadyExists = "ContentServerInternalNameAlreadyExists";


        /// <summary>
        /// ContentServer.ReferencedHostGroups and ContentServerFilter.HostGroupID are the links
        /// between content server types and host groups.
        /// </summary>
        public const string ContentServerIsAssignedToHostGroup = "ContentServerIsAssignedToHostGroup";


        // DeploymentSequenceManagement
        //-------------------------------------------------------------------

        public const string InvalidDeploymentSequenceName = "InvalidDeploymentSequenceName";


        public const string DeploymentSequenceNameAlreadyExists = "DeploymentSequenceNameAlreadyExists";


        // HostManagement
        //-------------------------------------------------------------------

        public const string InvalidVirtualOSID = "InvalidVirtualOSID";


        public const string UnknownVirtualOSID = "UnknownVirtualOSID";


        public const string ReferencedVirtualOSVersionsCanNotBeDeleted = "ReferencedVirtualOSVersionsCanNotBeDeleted";


        public const string InvalidVirtualOSAttributes = "InvalidVirtualOSAttributes";


        public const string VirtualOSNameAlreadyExists = "VirtualOSNameAlreadyExists";


        public const string VirtualOSVersionSequenceNotComplete = "VirtualOSVersionSequenceNotComplete";


        public const string InvalidHardwareTypeID = "InvalidHardwareTypeID";


        public const string UnknownHardwareTypeID = "UnknownHardwareTypeID";


        public const string InvalidHardwareTypeName = "InvalidHardwareTypeName";


        public const string InvalidHardwareTypeAttributes = "InvalidHardwareTypeAttributes";


        public const string HardwareTypeNameAlreadyExists = "HardwareTypeNameAlreadyExists";


        public const string HardwareTypeIsAssignedToHosts = "HardwareTypeIsAssignedToHosts";


        public const string DriverCollectionsAreAssignedToHardwareType = "DriverCollectionsAreAssignedToHardwareType";


        /// <summary>
        /// Host group codes appear here under HostManagement and again under HostGroupManagement
        /// further down.
        /// </summary>
        public const string InvalidHostGroupID = "InvalidHostGroupID";


        public const string UnknownHostGroupID = "UnknownHostGroupID";


        public const string InvalidHostGroupName = "InvalidHostGroupName";


        public const string HostGroupNameAlreadyExists = "HostGroupNameAlreadyExists";


        public const string HostGroupContainsHosts = "HostGroupContainsHosts";


        public const string HostGroupBroadcastAddressUserDefinedAlreadyExists = "HostGroupBroadcastAddressUserDefinedAlreadyExists";


        /// <summary>
        /// Sits alongside HostGroupBroadcastAddressPropertyName, whose UserDefined member is one of
        /// the three property names that enum defines.
        /// </summary>
        public const string HostGroupBroadcastAddressSystemDefinedChangeNotAllowed = "HostGroupBroadcastAddressSystemDefinedChangeNotAllowed";


        public const string UnknownVariableName = "UnknownVariableName";


        public const string InvalidHostName = "InvalidHostName";


        public const string InvalidVariableType = "InvalidVariableType";


        public const string InvalidVariableAllocation = "InvalidVariableAllocation";


        public const string InvalidHostAttributes = "InvalidHostAttributes";


        public const string InvalidHostID = "InvalidHostID";


        public const string HostNameAlreadyExists = "HostNameAlreadyExists";


        public const string BiosGuidAlreadyExists = "BiosGuidAlreadyExists";


        public const string UnknownHostID = "UnknownHostID";


        public const string InvalidBiosGuid = "InvalidBiosGuid";


        public const string InvalidAddress = "InvalidAddress";


        public const string InvalidSubnetMask = "InvalidSubnetMask";


        public const string InvalidNetworkInterfaceName = "InvalidNetworkInterfaceName";


        public const string InvalidNetworkInterfaceConfigurations = "InvalidNetworkInterfaceConfigurations";


        public const string InvalidNetworkInterfaceAttributes = "InvalidNetworkInterfaceAttributes";


        public const string NoIpConfigurationDefined = "NoIpConfigurationDefined";


        public const string InvalidIpConfiguration = "InvalidIpConfiguration";


        // DeploymentActionManagement
        //-------------------------------------------------------------------


        public const string InvalidDeploymentActionName = "InvalidDeploymentActionName";


        /// <summary>
        /// Reported by the Required check on DeploymentActionAttributes.PowerShellCodeBlock. The
        /// name rules on that class report InvalidDeploymentActionName, declared just above.
        /// </summary>
        public const string InvalidDeploymentActionPowerShellCodeBlock = "InvalidDeploymentActionPowerShellCodeBlock";


        /// <summary>
        /// This is the shared message for the 4000-character Description limit in
        /// BootImageAttributes, ContentServerAttributes and DeploymentActionAttributes. It sits
        /// under deployment actions but serves all three classes.
        /// </summary>
        public const string InvalidDescription = "InvalidDescription";


        public const string InvalidDeploymentActionAttributes = "InvalidDeploymentActionAttributes";


        /// <summary>
        /// Deployment actions are named through DeploymentActionAttributes.Name, which
        /// DeploymentAction also exposes as INamingContainer.Name.
        /// </summary>
        public const string DeploymentActionNameAlreadyExists = "DeploymentActionNameAlreadyExists";


        public const string InvalidDeploymentActionID = "InvalidDeploymentActionID";


        public const string UnknownDeploymentActionID = "UnknownDeploymentActionID";


        /// <summary>
        /// DeploymentAction.ReferencedDeploymentSequences and
        /// DeploymentActionFilter.DeploymentSequenceID are the links between action types and
        /// deployment sequences.
        /// </summary>
        public const string DeploymentActionIsAssignedToDeploymentSequence = "DeploymentActionIsAssignedToDeploymentSequence";


        // HostGroupManagement
        //-------------------------------------------------------------------

        public const string InvalidHostGroupAttributes = "InvalidHostGroupAttributes";


        public const string NoContentServerIDDefined = "NoContentServerIDDefined";


        public const string NoDeploymentSequenceAssignmentsDefined = "NoDeploymentSequenceAssignmentsDefined";


        public const string MoreThanOneDeploymentSequenceAssignmentDefined = "MoreThanOneDeploymentSequenceAssignmentDefined";


        public const string InvalidDeploymentSequenceAttributes = "InvalidDeploymentSequenceAttributes";


        public const string DeploymentSequenceIsAssignedToHostGroup = "DeploymentSequenceIsAssignedToHostGroup";


        // BootImageManagement
        //-------------------------------------------------------------------

        public const string InvalidBootImageName = "InvalidBootImageName";


        /// <summary>
        /// The boot image name rules in BootImageAttributes (required, at most 255 characters)
        /// report InvalidBootImageName, declared just above.
        /// </summary>
        public const string InvalidBootImageID = "InvalidBootImageID";


        public const string UnknownBootImageID = "UnknownBootImageID";


        public const string InvalidBootImageAttributes = "InvalidBootImageAttributes";


        /// <summary>
        /// Boot image names live in BootImageAttributes.Name, which BootImageAttributes.Equals
        /// compares together with Description.
        /// </summary>
        public const string BootImageNameAlreadyExists = "BootImageNameAlreadyExists";


        /// <summary>
        /// BootImage carries an IsDefault flag, and BootImageFilter can select by it.
        /// </summary>
        public const string OnlyOneBootImageCanBeRegistered = "OnlyOneBootImageCanBeRegistered";


        // HostJobManagement
        //-------------------------------------------------------------------

        public const string NoHostsDefined = "NoHostsDefined";


        // JobManagement
        //-------------------------------------------------------------------

        public const string InvalidHostJobName = "InvalidHostJobName";


        public const string InvalidHostJobID = "InvalidHostJobID";


        public const string UnknownHostJobID = "UnknownHostJobID";


        public const string InvalidBootOrder = "InvalidBootOrder";


        public const string DuplicateDeploymentSequence = "DuplicateDeploymentSequence";


        public const string InvalidRapidRecoveryJobConfig = "InvalidRapidRecoveryJobConfig";


        public const string InvalidDeploymentJobConfig = "InvalidDeploymentJobConfig";


        public const string InvalidHostJobStateTransition = "InvalidHostJobStateTransition";


        public const string DeploymentSequenceNotAssignedToHost = "DeploymentSequenceNotAssignedToHost";


        // PackageManagement
        //-------------------------------------------------------------------

        public const string InvalidPackageID = "InvalidPackageID";


        public const string UnknownPackageID = "UnknownPackageID";


        // CimConfigManagement
        //-------------------------------------------------------------------

        public const string InvalidConfigEntryID = "InvalidConfigEntryID";


        public const string UnknownConfigEntryID = "UnknownConfigEntryID";


        /// <summary>
        /// ConfigEntry.IsReadOnly is the flag with this name on the config entry type.
        /// </summary>
        public const string ConfigEntryIsReadOnly = "ConfigEntryIsReadOnly";


        /// <summary>
        /// ConfigAttributes carries only Value, so the attributes of a config entry amount to that
        /// one string.
        /// </summary>
        public const string InvalidConfigEntryAttributes = "InvalidConfigEntryAttributes";


        // DeviceManagement
        //-------------------------------------------------------------------

        public const string InvalidDriverCollectionID = "InvalidDriverCollectionID";


        public const string UnknownDriverCollectionID = "UnknownDriverCollectionID";


        public const string InvalidDriverCollectionAttributes = "InvalidDriverCollectionAttributes";


        public const string DriverCollectionAlreadyExists = "DriverCollectionAlreadyExists";


        // PermissionManagement
        //-------------------------------------------------------------------

        public const string InvalidSID = "InvalidSID";


        public const string PermissionProfileWithSpecifiedSIDAlreadyExists = "PermissionProfileWithSpecifiedSIDAlreadyExists";


        public const string NoHostGroupDefined = "NoHostGroupDefined";


        public const string HostGroupAssignmentNotPossibleIfProfileHasAccessToAllHostGroups = "HostGroupAssignmentNotPossibleIfProfileHasAccessToAllHostGroups";


        public const string InvalidPermissionProfileID = "InvalidPermissionProfileID";


        public const string InvalidPermissionProfileAttributes = "InvalidPermissionProfileAttributes";


        public const string UnknownPermissionProfileID = "UnknownPermissionProfileID";


        // VirtualOS
        //-------------------------------------------------------------------

        public const string InvalidVirtualOSName = "InvalidVirtualOSName";


        // HostJobManagement
        //-------------------------------------------------------------------

        public const string NoHostJobFound = "NoHostJobFound";

        
        // PackageManagement
        //-------------------------------------------------------------------

        public const string PackageNotExistingOrNotNew = "PackageNotExistingOrNotNew";


        /// <summary>
        /// These PackageManagement codes repeat an earlier section header and follow the
        /// JobManagement and VirtualOS groups.
        /// </summary>
        public const string DataPartitionSizeIsMissing = "DataPartitionSizeIsMissing";


        public const string DataPartitionDriveLetterIsMissing = "DataPartitionDriveLetterIsMissing";


        public const string InvalidDataPartitionDriveLetter = "InvalidDataPartitionDriveLetter";


        // ContentServerManagement
        //-------------------------------------------------------------------------

        public const string InvalidBusinessStartTime = "InvalidBusinessStartTime";


        public const string InvalidBusinessEndTime = "InvalidBusinessEndTime";


        /// <summary>
        /// ContentServerAttributes.BusinessTimeDefinition holds the start and end pair that this
        /// code and the two codes above it name.
        /// </summary>
        public const string InvalidBusinessTimeDefinition = "InvalidBusinessTimeDefinition";


        //-------------------------------------------------------------------------
        // Distribution of updated packages
        //-------------------------------------------------------------------------

        /// <summary>
        /// Requested revision of package is no more current.
        /// </summary>
        public const string RequestedRevisionOfPackageNotCurrent = "RequestedRevisionOfPackageNotCurrent";


        //-------------------------------------------------------------------
        // License-Management
        //-------------------------------------------------------------------

        public const string LicenseExpired = "LicenseExpired";


        /// <summary>
        /// The License-Management header groups constants by position only. Everything after it to
        /// the end of the class falls under it, including the system action and distributed package
        /// codes.
        /// </summary>
        public const string LicenseNotValidForVersion = "LicenseNotValidForVersion";


        public const string LicensedNumberOfHostsExceeded = "LicensedNumberOfHostsExceeded";


        public const string LicensedNumberOfContentServersExceeded = "LicensedNumberOfContentServersExceeded";


        /// <summary>
        /// The SystemAction codes follow the same pattern as the DeploymentAction set: name,
        /// PowerShell code block, attributes, duplicate name, and invalid and unknown ID.
        /// </summary>
        public const string InvalidSystemActionName = "InvalidSystemActionName";


        public const string InvalidSystemActionPowerShellCodeBlock = "InvalidSystemActionPowerShellCodeBlock";


        public const string InvalidSystemActionAttributes = "InvalidSystemActionAttributes";


        public const string SystemActionNameAlreadyExists = "SystemActionNameAlreadyExists";


        public const string InvalidSystemActionID = "InvalidSystemActionID";


        public const string UnknownSystemActionID = "UnknownSystemActionID";


        public const string AllocatedDistributedPackagesCanNotBeDeleted = "AllocatedDistributedPackagesCanNotBeDeleted";

    }
}
