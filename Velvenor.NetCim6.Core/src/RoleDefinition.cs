/*
 * Builds fixed lists of operation names, one public string array for each of Administrator, User,
 * ContentServer, PxeServer and OsdHandler. Each entry is the ToString of a member of one of the
 * nested enums, which yields the bare member identifier without the enum's name, so
 * BootImageManagement.ListBootImages becomes "ListBootImages". The enums serve here only as a
 * compiler-checked source of these names; their numeric values and member order are never used.
 * The arrays are filled once, when the static class is first touched, and are then shared by every
 * caller.
 */
namespace Velvenor.NetCim6.Core
{
    /// <summary>
    /// Only the five arrays are reachable from outside. The nested enums default to private, so
    /// other code sees these names solely as strings.
    /// </summary>
    internal static class RoleDefinition
    {
        /// <summary>
        /// Holds 104 names: every member of every nested enum except the six HostRuntimeManagement
        /// members, GetPackageResourceSummary, UpdateDistributedPackageState and
        /// AddDistributedPackages, which appear only in the service arrays further down. Entries
        /// are grouped by enum, but their order inside a group need not match the enum's; for
        /// example, GetDeploymentAction comes before ListDeploymentActions. readonly fixes only the
        /// field's reference, and the array object is shared, so a write to any element is seen by
        /// every later reader. A member added to an enum appears in no array until it is listed
        /// here or in another.
        /// </summary>
        public static readonly string[] Administrator = {
                                                            BootImageManagement.ListBootImages.ToString(),
                                                            BootImageManagement.GetBootImage.ToString(),
                                                            BootImageManagement.AddBootImage.ToString(),
                                                            BootImageManagement.SetBootImageAsDefault.ToString(),
                                                            BootImageManagement.UpdateBootImage.ToString(),
                                                            BootImageManagement.DeleteBootImages.ToString(),
                                                            ConfigManagement.ListConfigEntries.ToString(),
                                                            ConfigManagement.GetConfigEntry.ToString(),
                                                            ConfigManagement.UpdateConfigEntry.ToString(),
                                                            ContentServerManagement.ListContentServers.ToString(),
                                                            ContentServerManagement.GetContentServer.ToString(),
                                                            ContentServerManagement.AddContentServer.ToString(),
                                                            ContentServerManagement.UpdateContentServer.ToString(),
                                                            ContentServerManagement.DeleteContentServer.ToString(),
                                                            ContentServerManagement.CheckContentServersOnline.ToString(),
                                                            DeploymentActionManagement.GetDeploymentAction.ToString(),
                                                            DeploymentActionManagement.ListDeploymentActions.ToString(),
                                                            DeploymentActionManagement.AddDeploymentAction.ToString(),
                                                            DeploymentActionManagement.UpdateDeploymentAction.ToString(),
                                                            DeploymentActionManagement.DeleteDeploymentAction.ToString(),
                                                            DeploymentSequenceManagement.ListDeploymentSequences.ToString(),
                                                            DeploymentSequenceManagement.GetDeploymentSequence.ToString(),
                                                            DeploymentSequenceManagement.AddDeploymentSequence.ToString(),
                                                            DeploymentSequenceManagement.UpdateDeploymentSequence.ToString(),
                                                            DeploymentSequenceManagement.DeleteDeploymentSequence.ToString(),
                                                            DriverCollectionManagement.ListDriverCollections.ToString(),
                                                            DriverCollectionManagement.GetDriverCollection.ToString(),
                                                            DriverCollectionManagement.AddDriverCollection.ToString(),
                                                            DriverCollectionManagement.UpdateDriverCollection.ToString(),
                                                            DriverCollectionManagement.DeleteDriverCollection.ToString(),
                                                            HardwareTypeManagement.ListHardwareTypes.ToString(),
                                                            HardwareTypeManagement.GetHardwareType.ToString(),
                                                            HardwareTypeManagement.AddHardwareType.ToString(),
                                                            HardwareTypeManagement.UpdateHardwareType.ToString(),
                                                            HardwareTypeManagement.DeleteHardwareTypes.ToString(),
                                                            HostGroupManagement.ListHostGroups.ToString(),
                                                            HostGroupManagement.GetHostGroup.ToString(),
                                                            HostGroupManagement.AddHostGroup.ToString(),
                                                            HostGroupManagement.UpdateHostGroup.ToString(),
                                                            HostGroupManagement.DeleteHostGroup.ToString(),
                                                            HostGroupManagement.AddHostGroupBroadcastAddress.ToString(),
                                                            HostGroupManagement.DeleteHostGroupBroadcastAddress.ToString(),
                                                            HostGroupManagement.ListHostGroupBroadcastAddresses.ToString(),
                                                            HostGroupManagement.SetHostGroupBroadcastAddressEnabledState.ToString(),
                                                            HostGroupManagement.ConsolidateHostGroupBroadcastAddresses.ToString(),
                                                            HostJobManagement.ListHostJobs.ToString(),
                                                            HostJobManagement.GetJobSummaryState.ToString(),
                                                            HostJobManagement.CreateDeploymentJob.ToString(),
                                                            HostJobManagement.CreateRapidRecoveryJob.ToString(),
                                                            HostJobManagement.CancelHostJobs.ToString(),
                                                            HostJobManagement.WakeUpHosts.ToString(),
                                                            HostJobManagement.CheckHostsOnline.ToString(),
                                                            HostManagement.ListHosts.ToString(),
                                                            HostManagement.GetHostSyncSummaryState.ToString(),
                                                            HostManagement.SearchHosts.ToString(),
                                                            HostManagement.GetHost.ToString(),
                                                            HostManagement.AddHost.ToString(),
                                                            HostManagement.UpdateHost.ToString(),
                                                            HostManagement.DeleteHost.ToString(),
                                                            HostManagement.DeleteHosts.ToString(),
                                                            HostManagement.ResetConfigChangedFlag.ToString(),
                                                            HostManagement.PublishImportHostTemplate.ToString(),
                                                            HostManagement.ReadImportHostFile.ToString(),
                                                            HostManagement.ImportHosts.ToString(),
                                                            HostManagement.GetImportHostHandle.ToString(),
                                                            LicenseManagement.GetLicenseInfo.ToString(),
                                                            LogManagement.ListLoggerEntries.ToString(),
                                                            LogManagement.ListLogEntries.ToString(),
                                                            LogManagement.DeleteLogEntries.ToString(),
                                                            LogManagement.CleanupLogEntries.ToString(),
                                                            LogManagement.AddLogEntry.ToString(),
                                                            LogManagement.AddLogEntries.ToString(),
                                                            LogManagement.AddLogEntriesByGuid.ToString(),
                                                            PackageManagement.CreatePackage.ToString(),
                                                            PackageManagement.GetPackageSourcePath.ToString(),
                                                            PackageManagement.UpdatePackages.ToString(),
                                                            PackageManagement.ListPackages.ToString(),
                                                            PackageManagement.GetPackage.ToString(),
                                                            PackageManagement.CleanupPackages.ToString(),
                                                            PackageDistributionManagement.ListDistributedPackages.ToString(),
                                                            PackageDistributionManagement.Distribute.ToString(),
                                                            PackageDistributionManagement.Cancel.ToString(),
                                                            PackageDistributionManagement.DeleteDistributedPackages.ToString(),
                                                            PermissionManagement.GetRolesForUser.ToString(),
                                                            PermissionManagement.ListPermissionProfiles.ToString(),
                                                            PermissionManagement.GetUserPermissionProfile.ToString(),
                                                            PermissionManagement.GetPermissionProfile.ToString(),
                                                            PermissionManagement.AddPermissionProfile.ToString(),
                                                            PermissionManagement.UpdatePermissionProfile.ToString(),
                                                            PermissionManagement.DeletePermissionProfile.ToString(),
                                                            PermissionManagement.CheckAccountName.ToString(),
                                                            PermissionManagement.FindAccountBySid.ToString(),
                                                            PermissionManagement.FindAccounts.ToString(),
                                                            ServerRuntimeManagement.GetRuntimeData.ToString(),
                                                            SystemActionManagement.ListSystemActions.ToString(),
                                                            SystemActionManagement.GetSystemAction.ToString(),
                                                            SystemActionManagement.AddSystemAction.ToString(),
                                                            SystemActionManagement.UpdateSystemAction.ToString(),
                                                            SystemActionManagement.DeleteSystemActions.ToString(),
                                                            VirtualOSManagement.ListVirtualOperatingSystems.ToString(),
                                                            VirtualOSManagement.GetVirtualOS.ToString(),
                                                            VirtualOSManagement.AddVirtualOS.ToString(),
                                                            VirtualOSManagement.UpdateVirtualOS.ToString(),
                                                            VirtualOSManagement.DeleteVirtualOS.ToString()
                                                        };

        /// <summary>
        /// Holds 50 names, each also present in Administrator. For most areas it keeps only the
        /// List and Get reads, but it carries all seven HostJobManagement and all thirteen
        /// HostManagement members, including adding, updating, deleting and importing hosts. It has
        /// no SystemActionManagement entry, no CheckContentServersOnline, and only the two List
        /// reads of LogManagement. The last two entries, GetLicenseInfo and GetRuntimeData, sit
        /// outside the enum-grouped order used above them; order plays no part in the strings
        /// produced.
        /// </summary>
        public static readonly string[] User = {
                                                   BootImageManagement.ListBootImages.ToString(),
                                                   BootImageManagement.GetBootImage.ToString(),
                                                   ConfigManagement.ListConfigEntries.ToString(),
                                                   ConfigManagement.GetConfigEntry.ToString(),
                                                   ContentServerManagement.ListContentServers.ToString(),
                                                   ContentServerManagement.GetContentServer.ToString(),
                                                   DeploymentActionManagement.GetDeploymentAction.ToString(),
                                                   DeploymentActionManagement.ListDeploymentActions.ToString(),
                                                   DeploymentSequenceManagement.ListDeploymentSequences.ToString(),
                                                   DeploymentSequenceManagement.GetDeploymentSequence.ToString(),
                                                   DriverCollectionManagement.ListDriverCollections.ToString(),
                                                   DriverCollectionManagement.GetDriverCollection.ToString(),
                                                   HardwareTypeManagement.ListHardwareTypes.ToString(),
                                                   HardwareTypeManagement.GetHardwareType.ToString(),
                                                   HostGroupManagement.ListHostGroups.ToString(),
                                                   HostGroupManagement.GetHostGroup.ToString(),
                                                   HostGroupManagement.ListHostGroupBroadcastAddresses.ToString(),
                                                   HostJobManagement.ListHostJobs.ToString(),
                                                   HostJobManagement.GetJobSummaryState.ToString(),
                                                   HostJobManagement.CreateDeploymentJob.ToString(),
                                                   HostJobManagement.CreateRapidRecoveryJob.ToString(),
                                                   HostJobManagement.CancelHostJobs.ToString(),
                                                   HostJobManagement.WakeUpHosts.ToString(),
                                                   HostJobManagement.CheckHostsOnline.ToString(),
                                                   HostManagement.ListHosts.ToString(),
                                                   HostManagement.GetHostSyncSummaryState.ToString(),
                                                   HostManagement.SearchHosts.ToString(),
                                                   HostManagement.GetHost.ToString(),
                                                   HostManagement.AddHost.ToString(),
                                                   HostManagement.UpdateHost.ToString(),
                                                   HostManagement.DeleteHost.ToString(),
                                                   HostManagement.DeleteHosts.ToString(),
                                                   HostManagement.ResetConfigChangedFlag.ToString(),
                                                   HostManagement.PublishImportHostTemplate.ToString(),
                                                   HostManagement.ReadImportHostFile.ToString(),
                                                   HostManagement.ImportHosts.ToString(),
                                                   HostManagement.GetImportHostHandle.ToString(),
                                                   LogManagement.ListLoggerEntries.ToString(),
                                                   LogManagement.ListLogEntries.ToString(),
                                                   PackageManagement.ListPackages.ToString(),
                                                   PackageManagement.GetPackage.ToString(),
                                                   PackageDistributionManagement.ListDistributedPackages.ToString(),
                                                   PermissionManagement.GetRolesForUser.ToString(),
                                                   PermissionManagement.ListPermissionProfiles.ToString(),
                                                   PermissionManagement.GetUserPermissionProfile.ToString(),
                                                   PermissionManagement.GetPermissionProfile.ToString(),
                                                   VirtualOSManagement.ListVirtualOperatingSystems.ToString(),
                                                   VirtualOSManagement.GetVirtualOS.ToString(),
                                                   LicenseManagement.GetLicenseInfo.ToString(),
                                                   ServerRuntimeManagement.GetRuntimeData.ToString()
                                               };

        /// <summary>
        /// Holds eight names. Three cover package distribution, and two of them,
        /// UpdateDistributedPackageState and AddDistributedPackages, appear in no other array. It
        /// also has GetPackageResourceSummary, which it shares only with OsdHandler. The remaining
        /// four are the three LogManagement add calls and GetRolesForUser, a group that appears in
        /// each of the three service arrays.
        /// </summary>
        public static readonly string[] ContentServer = {
                                                            PackageDistributionManagement.ListDistributedPackages.ToString(),
                                                            PackageDistributionManagement.UpdateDistributedPackageState.ToString(),
                                                            PackageDistributionManagement.AddDistributedPackages.ToString(),
                                                            PackageManagement.GetPackageResourceSummary.ToString(),
                                                            LogManagement.AddLogEntry.ToString(),
                                                            LogManagement.AddLogEntries.ToString(),
                                                            LogManagement.AddLogEntriesByGuid.ToString(),
                                                            PermissionManagement.GetRolesForUser.ToString()
                                                        };

        /// <summary>
        /// Holds five names: the four shared with the other service arrays (the three log additions
        /// and GetRolesForUser) plus GetHostBootParams, its only HostRuntimeManagement member. It
        /// contains no read of packages, hosts or configuration.
        /// </summary>
        public static readonly string[] PxeServer = {
                                                        LogManagement.AddLogEntry.ToString(),
                                                        LogManagement.AddLogEntries.ToString(),
                                                        LogManagement.AddLogEntriesByGuid.ToString(),
                                                        PermissionManagement.GetRolesForUser.ToString(),
                                                        HostRuntimeManagement.GetHostBootParams.ToString()
                                                    };

        /// <summary>
        /// Holds eleven names: the four shared service entries, all six HostRuntimeManagement
        /// members and GetPackageResourceSummary. It is the only array with GetHostJobData,
        /// CompleteHostJob, ListAvailableContentServers, GetContentServerPackageMap and
        /// GetHostJobState, so removing one of them here leaves that name in no array at all.
        /// </summary>
        public static readonly string[] OsdHandler = {
                                                         LogManagement.AddLogEntry.ToString(),
                                                         LogManagement.AddLogEntries.ToString(),
                                                         LogManagement.AddLogEntriesByGuid.ToString(),
                                                         PermissionManagement.GetRolesForUser.ToString(),
                                                         HostRuntimeManagement.GetHostJobData.ToString(),
                                                         HostRuntimeManagement.CompleteHostJob.ToString(),
                                                         HostRuntimeManagement.ListAvailableContentServers.ToString(),
                                                         HostRuntimeManagement.GetContentServerPackageMap.ToString(),
                                                         HostRuntimeManagement.GetHostJobState.ToString(),
                                                         HostRuntimeManagement.GetHostBootParams.ToString(),
                                                         PackageManagement.GetPackageResourceSummary.ToString()
                                                     };

        /// <summary>
        /// Six boot image operations. Administrator lists all six; User lists only ListBootImages
        /// and GetBootImage; no service array uses any. The comma after DeleteBootImages is allowed
        /// by the language and adds no member.
        /// </summary>
        enum BootImageManagement
        {
            ListBootImages,
            GetBootImage,
            AddBootImage,
            SetBootImageAsDefault,
            UpdateBootImage,
            DeleteBootImages,
        }

        /// <summary>
        /// Administrator has all three members. User gets the two reads, so UpdateConfigEntry
        /// appears in Administrator alone.
        /// </summary>
        enum ConfigManagement
        {
            ListConfigEntries,
            GetConfigEntry,
            UpdateConfigEntry
        }

        /// <summary>
        /// Administrator has all six members; User gets only ListContentServers and
        /// GetContentServer. Despite the shared word, none of these names is in the ContentServer
        /// array, which draws on the package, log and permission enums instead.
        /// </summary>
        enum ContentServerManagement
        {
            ListContentServers,
            GetContentServer,
            AddContentServer,
            UpdateContentServer,
            DeleteContentServer,
            CheckContentServersOnline
        }

        /// <summary>
        /// Administrator has all five members; User gets only the List and Get pair. The strings
        /// are exact identifiers, so the singular DeleteDeploymentAction here differs from plural
        /// forms such as DeleteBootImages elsewhere.
        /// </summary>
        enum DeploymentActionManagement
        {
            ListDeploymentActions,
            GetDeploymentAction,
            AddDeploymentAction,
            UpdateDeploymentAction,
            DeleteDeploymentAction
        }

        /// <summary>
        /// Same split as deployment actions: all five members for Administrator, List and Get for
        /// User, and none for the service arrays.
        /// </summary>
        enum DeploymentSequenceManagement
        {
            ListDeploymentSequences,
            GetDeploymentSequence,
            AddDeploymentSequence,
            UpdateDeploymentSequence,
            DeleteDeploymentSequence
        }

        /// <summary>
        /// Administrator gets all five members; User gets only ListDriverCollections and
        /// GetDriverCollection.
        /// </summary>
        enum DriverCollectionManagement
        {
            ListDriverCollections,
            GetDriverCollection,
            AddDriverCollection,
            UpdateDriverCollection,
            DeleteDriverCollection
        }

        /// <summary>
        /// Administrator gets all five members; User gets the List and Get pair. The delete member
        /// is plural, DeleteHardwareTypes, and its string matches only that exact spelling.
        /// </summary>
        enum HardwareTypeManagement
        {
            ListHardwareTypes,
            GetHardwareType,
            AddHardwareType,
            UpdateHardwareType,
            DeleteHardwareTypes
        }

        /// <summary>
        /// All ten members are in Administrator. User gets ListHostGroups, GetHostGroup and
        /// ListHostGroupBroadcastAddresses, so the add, delete, enabled-state and consolidate
        /// broadcast address operations appear in Administrator alone.
        /// </summary>
        enum HostGroupManagement
        {
            ListHostGroups,
            GetHostGroup,
            AddHostGroup,
            UpdateHostGroup,
            DeleteHostGroup,
            ListHostGroupBroadcastAddresses,
            SetHostGroupBroadcastAddressEnabledState,
            DeleteHostGroupBroadcastAddress,
            AddHostGroupBroadcastAddress,
            ConsolidateHostGroupBroadcastAddresses
        }

        /// <summary>
        /// All seven members are in both Administrator and User, including job creation,
        /// cancellation and wake-up. GetJobSummaryState is listed second in both arrays though it
        /// is last here, which has no effect because only names are used.
        /// </summary>
        enum HostJobManagement
        {
            ListHostJobs,
            CreateDeploymentJob,
            CreateRapidRecoveryJob,
            CancelHostJobs,
            WakeUpHosts,
            CheckHostsOnline,
            GetJobSummaryState
        }

        /// <summary>
        /// All thirteen members appear in both Administrator and User, so both arrays carry the
        /// add, update, delete and import operations on hosts as well as the reads.
        /// </summary>
        enum HostManagement
        {
            ListHosts,
            SearchHosts,
            GetHost,
            AddHost,
            UpdateHost,
            DeleteHost,
            DeleteHosts,
            ResetConfigChangedFlag,
            PublishImportHostTemplate,
            ReadImportHostFile,
            ImportHosts,
            GetImportHostHandle,
            GetHostSyncSummaryState
        }

        /// <summary>
        /// None of these six members is in Administrator or User. OsdHandler lists all six, and
        /// PxeServer lists only GetHostBootParams, which is the one name those two arrays share
        /// outside the common log and permission four.
        /// </summary>
        enum HostRuntimeManagement
        {
            GetHostBootParams,
            GetHostJobData,
            CompleteHostJob,
            ListAvailableContentServers,
            GetContentServerPackageMap,
            GetHostJobState
        }

        /// <summary>
        /// Its single member supplies the string "GetLicenseInfo", which appears in Administrator
        /// and User and in no service array.
        /// </summary>
        enum LicenseManagement
        {
            GetLicenseInfo
        }

        /// <summary>
        /// Administrator has all seven members; User has only ListLoggerEntries and ListLogEntries.
        /// AddLogEntry, AddLogEntries and AddLogEntriesByGuid are in Administrator and in each of
        /// the three service arrays. DeleteLogEntries and CleanupLogEntries appear in Administrator
        /// alone.
        /// </summary>
        enum LogManagement
        {
            ListLoggerEntries,
            ListLogEntries,
            DeleteLogEntries,
            CleanupLogEntries,
            AddLogEntry,
            AddLogEntries,
            AddLogEntriesByGuid
        }

        /// <summary>
        /// Administrator has ListDistributedPackages, Distribute, Cancel and
        /// DeleteDistributedPackages; User has only ListDistributedPackages; ContentServer has the
        /// List read plus UpdateDistributedPackageState and AddDistributedPackages. Because
        /// ToString drops the enum name, Distribute and Cancel become the bare strings "Distribute"
        /// and "Cancel", so a member with the same identifier in any other enum would yield an
        /// identical string.
        /// </summary>
        enum PackageDistributionManagement
        {
            ListDistributedPackages,
            UpdateDistributedPackageState,
            Distribute,
            Cancel,
            AddDistributedPackages,
            DeleteDistributedPackages
        }

        /// <summary>
        /// Administrator has every member except GetPackageResourceSummary, which only
        /// ContentServer and OsdHandler carry. User gets only ListPackages and GetPackage.
        /// </summary>
        enum PackageManagement
        {
            CreatePackage,
            GetPackageSourcePath,
            UpdatePackages,
            ListPackages,
            GetPackage,
            GetPackageResourceSummary,
            CleanupPackages
        }

        /// <summary>
        /// GetRolesForUser is in all five arrays. Administrator has all ten members. User adds
        /// ListPermissionProfiles, GetPermissionProfile and GetUserPermissionProfile, while the
        /// account lookups and the profile add, update and delete appear in Administrator alone.
        /// </summary>
        enum PermissionManagement
        {
            GetRolesForUser,
            ListPermissionProfiles,
            GetPermissionProfile,
            AddPermissionProfile,
            UpdatePermissionProfile,
            DeletePermissionProfile,
            CheckAccountName,
            FindAccountBySid,
            FindAccounts,
            GetUserPermissionProfile
        }

        /// <summary>
        /// GetRuntimeData appears in Administrator and User only.
        /// </summary>
        enum ServerRuntimeManagement
        {
            GetRuntimeData
        }

        /// <summary>
        /// All five members are in Administrator and none is in any other array, so User has no
        /// system action entry at all.
        /// </summary>
        enum SystemActionManagement
        {
            ListSystemActions,
            GetSystemAction,
            AddSystemAction,
            UpdateSystemAction,
            DeleteSystemActions
        }

        /// <summary>
        /// Administrator has all five members; User gets only ListVirtualOperatingSystems and
        /// GetVirtualOS.
        /// </summary>
        enum VirtualOSManagement
        {
            ListVirtualOperatingSystems,
            GetVirtualOS,
            AddVirtualOS,
            UpdateVirtualOS,
            DeleteVirtualOS
        }
    }
}
