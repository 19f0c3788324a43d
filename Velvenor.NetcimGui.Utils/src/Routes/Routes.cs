/*
 * Holds the GUI's route-name strings as compile-time constants, grouped by feature area into
 * regions, with no logic or state of its own. Referencing a member keeps each name spelled in one
 * place. Most values repeat their member name exactly; a few differ, and those are marked below.
 */
using System;
using System.Collections.Generic;

namespace Velvenor.NetcimGui.Utils.Routes
{
    /// <summary>
    /// Every member is a const, so its value is copied into each referencing assembly at compile
    /// time. Changing a string means rebuilding those assemblies, or they keep the old value. All
    /// values are currently distinct from one another.
    /// </summary>
    public static class Routes
    {
        /// <summary>
        /// Unlike most entries, the value does not repeat the member name, so search for the string
        /// itself when tracing where this route is used.
        /// </summary>
        public const string Index = "Yandex";
        #region  Content Server
        /// <summary>
        /// Search and DashboardMain sit in the Content Server region even though their names carry
        /// no content-server prefix.
        /// </summary>
        public const string Search = "Search";
        public const string DashboardMain = "DashboardMain";
        public const string ContentServerList = "ContentServerList";
        public const string ContentServerFilter = "ContentServerFilter";
        public const string ContentServerEdit = "ContentServerEdit";
        public const string ContentServerDelete = "ContentServerDelete";
        public const string ContentServerOnlineStatus = "ContentServerOnlineStatus";
        /// <summary>
        /// The value is ContentServerGetPackages rather than the member name, so any code comparing
        /// against the literal must use that spelling.
        /// </summary>
        public const string ContentServerPackage = "ContentServerGetPackages";
        /// <summary>
        /// Package listings, like the host, log and sequence lists, have a separate Page route and
        /// a Filter route next to their main list route.
        /// </summary>
        public const string ContentServerPackagePage = "ContentServerPackagePage";
        public const string ContentServerPackageFilter = "ContentServerPackageFilter";
        public const string ContentServerRedistributePackage = "ContentServerRedistributePackage";
        public const string ContentServerCancelPackage = "ContentServerCancelPackage";
        public const string ContentServerDeletePackage = "ContentServerDeletePackage";
        public const string DeployActionList = "DeployActionList";
        public const string DeployActionFilter = "DeployActionFilter";
        public const string DeployActionCreate = "DeployActionCreate";
        public const string DeployActionEdit = "DeployActionEdit";
        public const string DeployActionDelete = "DeployActionDelete";
        public const string DriverList = "DriverList";
        public const string DriverCreate = "DriverCreate";
        public const string DriverEdit = "DriverEdit";
        public const string DriverDelete = "DriverDelete";

        #endregion
        #region Global Settings
        public const string GlobalSettingsList = "GlobalSettingsList";
        #endregion
        #region Hardware Type
        public const string HardwareTypeList = "HardwareTypeList";
        public const string HardwareTypeCreate = "HardwareTypeCreate";
        public const string HardwareTypeEdit = "HardwareTypeEdit";
        public const string HardwareTypeDelete = "HardwareTypeDelete";
        #endregion
        #region HostList
        public const string HostList = "HostList";
        public const string HostListPage = "HostListPage";
        public const string HostFilter = "HostFilter";
        public const string HostCreate = "HostCreate";
        public const string HostEdit = "HostEdit";
        public const string HostDeleteList = "HostDeleteList";
        public const string HostSave = "HostSave";
        public const string HostVariables = "HostVariables";
        public const string HostAllVariableOptions = "HostAllVariableOptions";
        public const string HostStartActions = "HostStartActions";
        public const string HostImport = "HostImport";
        /// <summary>
        /// Both this value and HostValidateImportFile's drop the Host prefix that the member names
        /// carry, so a search for "Host" in literals misses them.
        /// </summary>
        public const string HostDownLoadTemplateFile = "DownLoadTemplateFile";
        public const string HostValidateImportFile = "ValidateImportFile";
        public const string HostOnlineStatus = "HostOnlineStatus";
        #endregion
        #region Host Group
        public const string HostGroupList = "HostGroupList"; 
        public const string HostGroupFilter = "HostGroupFilter";
        public const string HostGroupCreate = "HostGroupCreate";
        public const string HostGroupEdit = "HostGroupEdit";
        public const string HostGroupDelete = "HostGroupDelete";
        public const string HostGroupSubmit = "HostGroupSubmit";
        public const string HostGroupStartActions = "HostGroupStartActions";
        /// <summary>
        /// The value drops both the HostGroup prefix and the Get verb of the member name.
        /// </summary>
        public const string HostGroupGetDeploymentSequenceAndContentServers = "DeploymentSequenceAndContentServers";
        public const string HostGroupAddServers = "HostGroupAddServers";
        public const string HostGroupCopy = "HostGroupCopy";
        #endregion
        #region Jobs
        public const string JobList = "JobList";
        public const string JobCancel = "JobCancel";
        public const string JobCreate = "JobCreate";
        public const string JobCreateSubmit = "JobCreateSubmit";
        public const string JobSequenceList = "JobSequenceList";
        public const string JobFilter = "JobFilter";
        #endregion
        #region Log List
        public const string LogList = "LogList";
        public const string LogFilter = "LogFilter";
        public const string LogListPage = "LogListPage";
        public const string LogDetails = "LogDetails";
        #endregion
        #region Sequence List
        public const string SequenceList = "SequenceList";
        public const string SequenceListPage = "SequenceListPage";
        public const string SequenceFilter = "SequenceFilter";
        public const string SequenceCreate = "SequenceCreate";
        public const string SequenceCopy = "SequenceCopy";
        public const string SequenceEdit = "SequenceEdit";
        public const string SequenceDelete = "SequenceDelete";
        public const string SequenceSubmit = "SequenceSubmit";
        #endregion
        #region Sequence Child Action
        /// <summary>
        /// Child actions of a sequence have only a submit route here, with no list, edit or delete
        /// counterparts.
        /// </summary>
        public const string SequenceChildActionSubmit = "SequenceChildActionSubmit";
        #endregion
        #region Variable
        /// <summary>
        /// Variables likewise have only a submit route in this class.
        /// </summary>
        public const string VariableSubmit = "VariableSubmit";
        #endregion
        #region User List
        public const string UserList = "UserList";
        public const string UserCreate = "UserCreate";
        public const string UserEdit = "UserEdit";
        public const string UserDelete = "UserDelete";
        public const string UserSearch = "UserSearch";
        #endregion
        #region Virtual OS List
        public const string VirtualOsList = "VirtualOsList";
        #endregion
        /// <summary>
        /// ChangeLanguage and PackageUpdate sit outside any region, between the feature areas and
        /// the error routes.
        /// </summary>
        public const string ChangeLanguage = "ChangeLanguage";
        public const string PackageUpdate = "PackageUpdate";
        #region Errors
        /// <summary>
        /// The error-page routes: a general error, a page that was not found, and an unauthorized
        /// request, named to match those cases.
        /// </summary>
        public const string Error = "Error";
        public const string PageNotFound = "PageNotFound";
        public const string Unauthorized = "Unauthorized";
        #endregion
    }
}
