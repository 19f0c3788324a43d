using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using log4net;

using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HardwareTypeManagement;
using Velvenor.NetCim6.Common.HostGroupManagement;
using Velvenor.NetCim6.Common.HostManagement;
using Velvenor.NetCim6.DataAccess;
using System.IO;
using System.Reflection;

namespace Velvenor.NetCim6.Core.HostManagement
{
    /// <summary>
    /// Host manager class.
    /// </summary>
    internal class HostManager : IHostManager
    {
        /// <summary>
        /// Log instance.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Host validation.
        /// </summary>
        private readonly IHostValidation validation;

        /// <summary>
        /// Host data access.
        /// </summary>
        private readonly IHostDataAccess dataAccess;

        /// <summary>
        /// Host group data access.
        /// </summary>
        private readonly IHostGroupDataAccess hostGroupDataAccess;

        /// <summary>
        /// Hardware type reader.
        /// </summary>
        private readonly IHardwareTypeReader hardwareTypeReader;

        /// <summary>
        /// The import helper
        /// </summary>
        private readonly IImportHelper importHelper;

        /// <summary>
        /// The import host handles
        /// </summary>
        private readonly List<ImportHostHandle> importHostHandles;

        /// <summary>
        /// Initializes a new instance of the <see cref="HostManager" /> class.
        /// </summary>
        /// <param name="validation">Host validation.</param>
        /// <param name="hostDataAccess">Host data access.</param>
        /// <param name="hostGroupDataAccess">HostGroup data access.</param>
        /// <param name="hardwareTypeReader">Hardware type reader.</param>
        /// <param name="importHelper">The import helper.</param>
        public HostManager(IHostValidation validation, IHostDataAccess hostDataAccess, IHostGroupDataAccess hostGroupDataAccess, IHardwareTypeReader hardwareTypeReader, IImportHelper importHelper)
        {
            if (validation == null)
            {
                throw new ArgumentNullException("validation");
            }

            if (hostDataAccess == null)
            {
                throw new ArgumentNullException("hostDataAccess");
            }

            if (hostGroupDataAccess == null)
            {
                throw new ArgumentNullException("hostGroupDataAccess");
            }

            if (hardwareTypeReader == null)
            {
                throw new ArgumentNullException("hardwareTypeReader");
            }

            if (importHelper == null)
            {
                throw new ArgumentNullException("importHelper");
            }

            this.validation = validation;
            this.dataAccess = hostDataAccess;
            this.hostGroupDataAccess = hostGroupDataAccess;
            this.hardwareTypeReader = hardwareTypeReader;
            this.importHelper = importHelper;
            // Import handles are kept in memory on this instance only, so a handle can be found
            // only through the same manager that created it.
            this.importHostHandles = new List<ImportHostHandle>();
        }

        /// <summary>
        /// Lists the hosts.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="orderDefinitions">The list of host property names and order direction.</param>
        /// <param name="skip">The number of hosts to leave out at the start of the collection.</param>
        /// <param name="take">The number of hosts to take.</param>
        /// <returns>
        /// The collection of hosts and the total count.
        /// </returns>
        /// <exception cref="Velvenor.NetCim6.Common.NetCimDataAccessException">When the data access call threw an exception.</exception>
        /// <exception cref="Velvenor.NetCim6.Common.NetCimException">When something wrong happened in the core.</exception>
        public ListResult<Host> ListHosts(HostFilter filter = null, IEnumerable<OrderDefinition<HostPropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
        {
            try
            {
                // Data access exceptions pass through unchanged. Anything else is wrapped so that
                // callers only ever see NetCim exception types.
                return this.dataAccess.ListHosts(filter, orderDefinitions, skip, take);
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new NetCimException("An unexpected exception occurred.", e);
            }
        }

        /// <summary>
        /// Searches the hosts.
        /// </summary>
        /// <param name="searchCriteria">The search criteria.</param>
        /// <param name="skip">The number of hosts to leave out at the start of the collection.</param>
        /// <param name="take">The number of hosts to take.</param>
        /// <returns>
        /// The collection of hosts.
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="searchCriteria" /> is <c>null</c>.</exception>
        /// <exception cref="Velvenor.NetCim6.Common.NetCimDataAccessException">When the data access call threw an exception.</exception>
        /// <exception cref="Velvenor.NetCim6.Common.NetCimException">When something wrong happened in the core.</exception>
        public ListResult<Host> SearchHosts(string searchCriteria, int skip = 0, int take = 1000)
        {
            // A null criteria is rejected before the try block, so the caller gets the
            // ArgumentNullException itself rather than a wrapped exception.
            if (searchCriteria == null)
            {
                throw new ArgumentNullException("searchCriteria");
            }

            try
            {
                return this.dataAccess.SearchHosts(searchCriteria, skip, take);
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new NetCimException("An unexpected exception occurred.", e);
            }
        }

        /// <summary>
        /// Gets the host.
        /// </summary>
        /// <param name="id">The host identifier.</param>
        /// <returns>
        /// The host.
        /// </returns>
        /// <exception cref="Velvenor.NetCim6.Common.NetCimInvalidParameterException">
        /// <paramref name="id" /> is less than 1.
        /// </exception>
        /// <exception cref="Velvenor.NetCim6.Common.NetCimNotFoundException">The host was not found.</exception>
        /// <exception cref="Velvenor.NetCim6.Common.NetCimDataAccessException">When the data access call threw an exception.</exception>
        /// <exception cref="Velvenor.NetCim6.Common.NetCimException">When something wrong happened in the core.</exception>
        public Host GetHost(int id)
        {
            try
            {
                this.validation.ValidateGetHost(id);
                return this.dataAccess.GetHost(id);
            }
            catch (NetCimException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new NetCimException("An unexpected exception occurred.", e);
            }
        }

        /// <summary>
        /// Adds the host.
        /// </summary>
        /// <param name="attributes">The host attributes.</param>
        /// <returns>
        /// The host identifier of the new host.
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="attributes" /> is <c>null</c>.</exception>
        /// <exception cref="Velvenor.NetCim6.Common.NetCimInvalidParameterException"><paramref name="attributes" /> is invalid.</exception>
        /// <exception cref="Velvenor.NetCim6.Common.NetCimDuplicateException">The host already exists.</exception>
        /// <exception cref="Velvenor.NetCim6.Common.NetCimDataAccessException">When the data access call threw an exception.</exception>
        /// <exception cref="Velvenor.NetCim6.Common.NetCimException">When something wrong happened in the core.</exception>
        public int AddHost(HostAttributes attributes)
        {
            // This null check sits outside the try block so the ArgumentNullException is not
            // wrapped in a NetCimException.
            if (attributes == null)
            {
                throw new ArgumentNullException("attributes");
            }

            try
            {
                this.validation.ValidateAddHost(attributes);
                int hostID = this.dataAccess.AddHost(attributes);
                // A new host changes its own state and the state of the group it joins, so both
                // are recalculated right after the insert.
                this.UpdateDependingStatesByHost(hostID);

                return hostID;
            }
            catch (NetCimException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new NetCimException("An unexpected exception occurred.", e);
            }
        }

        /// <summary>
        /// Updates the host.
        /// </summary>
        /// <param name="id">The host identifier.</param>
        /// <param name="attributes">The host attributes.</param>
        /// <returns><c>true</c> when the host was updated, <c>false</c> otherwise.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="attributes" /> is <c>null</c>.</exception>
        /// <exception cref="Velvenor.NetCim6.Common.NetCimInvalidParameterException"><paramref name="id" /> or <paramref name="attributes" /> is invalid.</exception>
        /// <exception cref="Velvenor.NetCim6.Common.NetCimNotFoundException">The host was not found.</exception>
        /// <exception cref="Velvenor.NetCim6.Common.NetCimDuplicateException">The host already exists with the same name.</exception>
        /// <exception cref="Velvenor.NetCim6.Common.NetCimDataAccessException">When the data access call threw an exception.</exception>
        /// <exception cref="Velvenor.NetCim6.Common.NetCimException">When something wrong happened in the core.</exception>
        public bool UpdateHost(int id, HostAttributes attributes)
        {
            if (attributes == null)
            {
                throw new ArgumentNullException("attributes");
            }

            try
            {
                this.validation.ValidateUpdateHost(id, attributes);
                // The old group ID must be read before UpdateHost runs. Once the update is done,
                // GetHost would return the new group, and the group the host left would never get
                // its state refreshed.
                int oldHostGroupId = this.dataAccess.GetHost(id).HostGroupID;
                int newHostGroupId = attributes.HostGroupID;

                bool isUpdated = this.dataAccess.UpdateHost(id, attributes);

                // Group states only depend on membership here, so both groups are recalculated
                // only when the host actually moved. The old group loses a member and the new one
                // gains one.
                if (oldHostGroupId != newHostGroupId)
                {
                    this.UpdateDependingStatesByHostGroup(oldHostGroupId);
                    this.UpdateDependingStatesByHostGroup(newHostGroupId);
                }

                return isUpdated;
            }
            catch (NetCimException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new NetCimException("An unexpected exception occurred.", e);
            }
        }

        /// <summary>
        /// Deletes the host.
        /// </summary>
        /// <param name="id">The host identifier.</param>
        /// <exception cref="Velvenor.NetCim6.Common.NetCimInvalidParameterException"><paramref name="id" /> is invalid.</exception>
        /// <exception cref="Velvenor.NetCim6.Common.NetCimNotFoundException">The host was not found.</exception>
        /// <exception cref="Velvenor.NetCim6.Common.NetCimDataAccessException">When the data access call threw an exception.</exception>
        /// <exception cref="Velvenor.NetCim6.Common.NetCimException">When something wrong happened in the core.</exception>
        public void DeleteHost(int id)
        {
            // A single delete goes through the batch path, so it gets the same validation and
            // group refresh.
            this.DeleteHosts(id);
        }

        /// <summary>
        /// Deletes the provided hosts.
        /// </summary>
        /// <param name="ids">Host IDs.</param>
        /// <exception cref="Velvenor.NetCim6.Common.NetCimInvalidParameterException"><paramref name="ids" /> is empty.</exception>
        /// <exception cref="Velvenor.NetCim6.Common.NetCimNotFoundException">One or more hosts were not found.</exception>
        /// <exception cref="Velvenor.NetCim6.Common.NetCimDataAccessException">When the data access call threw an exception.</exception>
        /// <exception cref="Velvenor.NetCim6.Common.NetCimException">When something wrong happened in the core.</exception>
        public void DeleteHosts(params int[] ids)
        {
            try
            {
                // Validation runs first, so the group lookups below only run for IDs that passed
                // validation.
                this.validation.ValidateDeleteHosts(ids);

                // The group IDs are collected before the delete because the hosts can no longer be
                // looked up afterwards. Distinct makes sure each affected group is recalculated
                // only once, even when several deleted hosts shared a group.
                List<int> hostGroupIDs = ids.Select(x => this.dataAccess.GetHost(x).HostGroupID).Distinct().ToList();

                this.dataAccess.DeleteHosts(ids);

                hostGroupIDs.ForEach(x =>
                {
                    this.UpdateDependingStatesByHostGroup(x);
                });
            }
            catch (NetCimException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new NetCimException("An unexpected exception occurred while deleting hosts.", e);
            }
        }

        /// <summary>
        /// Resets the sync pending flag.
        /// </summary>
        /// <param name="ids">The host IDs.</param>
        /// <exception cref="ArgumentNullException"><paramref name="ids" /> is <c>null</c>.</exception>
        /// <exception cref="Velvenor.NetCim6.Common.NetCimNotFoundException">One or more hosts were not found.</exception>
        /// <exception cref="Velvenor.NetCim6.Common.NetCimDataAccessException">When the data access call threw an exception.</exception>
        /// <exception cref="Velvenor.NetCim6.Common.NetCimException">When something wrong happened in the core.</exception>
        public void ResetConfigChangedFlag(IEnumerable<int> ids)
        {
            if (ids == null)
            {
                throw new ArgumentNullException("ids");
            }

            try
            {
                // The flag is reset for the whole set only after validation accepts all of the
                // IDs.
                this.validation.ValidateResetConfigChangedFlag(ids);
                this.dataAccess.ResetConfigChangedFlag(ids);
            }
            catch (NetCimException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new NetCimException("An unexpected exception occurred.", e);
            }
        }

        /// <summary>
        /// Publishes the import host template.
        /// </summary>
        /// <returns>the template stream.</returns>
        public Stream PublishImportHostTemplate()
        {
            try
            {
                Log.Debug("Publish template for host import.");

                // ValidateContent reads columns by position in exactly this order, so reordering
                // this header breaks the import.
                string[] mainWorksheetHeader = { "HostName", "SMBiosGuid", "HardwareType", "HostGroup" };
                string[] hardwareTypes = this.hardwareTypeReader.ListHardwareTypes().Items.Select(x => x.Name).ToArray();
                string[] hostGroupNames = this.hostGroupDataAccess.ListHostGroups().Items.Select(x => x.Name).ToArray();
                // Without a current claims principal, the template metadata records a fixed
                // placeholder instead of a user name.
                string userOrSystem = System.Security.Claims.ClaimsPrincipal.Current == null
                                    ? "Unknown User"
                                    : System.Security.Claims.ClaimsPrincipal.Current.Identity.Name;
                // The timestamp is in UTC with a fixed, culture-independent format, for example
                // "2020-01-31 14:05:09".
                string[] metaDataLines = { userOrSystem, DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss") };

                ImportTemplateInfo info = new ImportTemplateInfo
                {
                    MainWorksheetName = "Hosts",
                    MainWorksheetHeaders = mainWorksheetHeader,
                    InfoWorksheets = new Dictionary<string, string[]>
                    {
                        { "HardwareTypes", hardwareTypes },
                        { "HostGroups", hostGroupNames },
                        { "MetaData", metaDataLines }
                    }
                };

                Stream template = this.importHelper.CreateImportTemplate(info);

                Log.Debug("Publishing template for host import finished.");
                return template;
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new NetCimException("An unexpected exception occurred.", e);
            }
        }

        /// <summary>
        /// Reads the import host file.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns>the imported host attributes.</returns>
        /// <exception cref="ArgumentNullException">The stream is <c>null</c>.</exception>
        public ICollection<ImportHostAttributes> ReadImportHostFile(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            try
            {
                Log.Debug("Read file for host import.");

                string[,] content = this.importHelper.ReadFirstWorksheet(stream);
                List<ImportHostAttributes> result = this.ValidateContent(content);
                return result;
            }
            catch (NetCimDataAccessException)
            {
                // Only data access exceptions pass through unchanged here. Other failures,
                // including a stream the helper cannot read, become a generic NetCimException.
                throw;
            }
            catch (Exception e)
            {
                throw new NetCimException("An unexpected exception occurred.", e);
            }
        }

        /// <summary>
        /// Validates the content.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <returns>The imported host attributes.</returns>
        private List<ImportHostAttributes> ValidateContent(string[,] content)
        {
            List<ImportHostAttributes> result = new List<ImportHostAttributes>();
            // These caches live for one file only. They map a name to its ID, so each distinct
            // hardware type or host group is looked up once. Names that fail to resolve are not
            // cached, so a bad name is looked up again on every row that uses it.
            Dictionary<string, int> hardwareTypes = new Dictionary<string, int>();
            Dictionary<string, int> hostGroups = new Dictionary<string, int>();

            // Row 0 holds the header written by the template, so data starts at row 1. Columns 0
            // to 3 follow the header order: name, BIOS GUID, hardware type, host group.
            for (int rowIndex = 1; rowIndex < content.GetLength(0); rowIndex++)
            {
                ImportHostAttributes host = new ImportHostAttributes();
                host.ErrorMessages = new List<string>();

                host.Name = content[rowIndex, 0];
                // Duplicate names are checked only against hosts already stored. Two rows in the
                // same file with the same new name are both marked OK here.
                host.ImportHostState = this.dataAccess.HostNameExists(host.Name) ? ImportHostState.Existing : ImportHostState.New;

                this.ValidateBiosGuid(host, content[rowIndex, 1]);
                this.ValidateHardwareType(hardwareTypes, host, content[rowIndex, 2]);
                this.ValidateHostGroupName(hostGroups, host, content[rowIndex, 3]);

                try
                {
                    // rowIndex equals the number of data rows read so far, including this one. On
                    // row 3, for example, this checks whether adding 3 hosts is allowed. A row
                    // past the limit gets the error code, while earlier rows pass.
                    this.validation.ValidateAddingANumberOfHost(rowIndex);
                    this.validation.ValidateAddHost(host);
                }
                catch (NetCimBusinessException e)
                {
                    // Business rule failures become per-row error codes, and the row is still
                    // returned. Any other exception leaves ValidateContent and is wrapped by
                    // ReadImportHostFile.
                    host.ErrorMessages.Add(e.ErrorCode);
                }

                result.Add(host);
            }

            return result;
        }

        /// <summary>
        /// Validates the name of the host group.
        /// </summary>
        /// <param name="hostGroups">The host groups.</param>
        /// <param name="host">The host.</param>
        /// <param name="hostGroupName">Name of the host group.</param>
        private void ValidateHostGroupName(Dictionary<string, int> hostGroups, ImportHostAttributes host, string hostGroupName)
        {
            if (hostGroups.ContainsKey(hostGroupName))
            {
                host.HostGroupID = hostGroups[hostGroupName];
            }
            else
            {
                try
                {
                    host.HostGroupID = this.hostGroupDataAccess.GetHostGroupIDByName(hostGroupName);
                    hostGroups.Add(hostGroupName, host.HostGroupID);
                }
                catch (Exception)
                {
                    // Any exception from the lookup, not only a missing name, is reported as this
                    // one error code, and HostGroupID keeps its previous value.
                    host.ErrorMessages.Add("InvalidHostGroupName");
                }
            }
        }

        /// <summary>
        /// Validates the name of the hardware type.
        /// </summary>
        /// <param name="hardwareTypes">The hardware types.</param>
        /// <param name="host">The host.</param>
        /// <param name="hardwareTypeName">Name of the hardware type.</param>
        private void ValidateHardwareType(Dictionary<string, int> hardwareTypes, ImportHostAttributes host, string hardwareTypeName)
        {
            if (hardwareTypes.ContainsKey(hardwareTypeName))
            {
                host.HardwareTypeID = hardwareTypes[hardwareTypeName];
            }
            else
            {
                try
                {
                    host.HardwareTypeID = this.hardwareTypeReader.GetHardwareTypeIDByName(hardwareTypeName);
                    hardwareTypes.Add(hardwareTypeName, host.HardwareTypeID);
                }
                catch (Exception)
                {
                    // Any exception from the lookup is reported as this one error code, and
                    // HardwareTypeID keeps its previous value.
                    host.ErrorMessages.Add("InvalidHardwareTypeName");
                }
            }
        }

        /// <summary>
        /// Validates the bios guid.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <param name="guid">The unique identifier.</param>
        private void ValidateBiosGuid(ImportHostAttributes host, string guid)
        {
            Guid hostGuid;
            if (!Guid.TryParse(guid, out hostGuid))
            {
                host.ErrorMessages.Add("InvalidBiosGuid");
            }

            // The assignment runs whether or not parsing succeeded. A row with an unparsable GUID
            // still gets a BiosGuid value, so its ErrorMessages entry is what marks it as invalid.
            host.BiosGuid = hostGuid;
        }

        /// <summary>
        /// Handles the add hosts.
        /// </summary>
        /// <param name="hostImportItems">The host attributes.</param>
        private void HandleAddHosts(IEnumerable<HostImportItem> hostImportItems)
        {
            foreach (HostImportItem hostImportItem in hostImportItems)
            {
                // ImportHostResult is a reference type shared with the handle's result list, so
                // these writes show up to callers of GetImportHostHandle while the import is still
                // running. The struct copy made by foreach does not matter, because only the
                // referenced result is changed.
                hostImportItem.ImportHostResult.ImportHostActionState = ImportHostActionState.Running;

                try
                {
                    // Each host goes through the full AddHost path: validation, insert, then host
                    // and group state updates. A failure is recorded on that item and the loop
                    // goes on with the next one.
                    int hostID = this.AddHost(hostImportItem.HostAttributes);
                    hostImportItem.ImportHostResult.HostID = hostID;
                    hostImportItem.ImportHostResult.ImportHostAction = ImportHostAction.Added;
                }
                catch (NetCimBusinessException e)
                {
                    hostImportItem.ImportHostResult.ImportHostAction = ImportHostAction.Failed;
                    hostImportItem.ImportHostResult.ErrorMessage = e.ErrorCode;
                }
                catch (Exception e)
                {
                    hostImportItem.ImportHostResult.ImportHostAction = ImportHostAction.Failed;
                    // Business exceptions report their ErrorCode. Anything else reports its
                    // Message text, so the kind of string in ErrorMessage depends on the exception
                    // type.
                    hostImportItem.ImportHostResult.ErrorMessage = e.Message;
                }

                // CompletedTime and the Completed state are set for every item, whether it
                // succeeded or failed.
                hostImportItem.ImportHostResult.CompletedTime = DateTime.UtcNow;
                hostImportItem.ImportHostResult.ImportHostActionState = ImportHostActionState.Completed;
            }
        }

        /// <summary>
        /// Updates the depending states by host.
        /// </summary>
        /// <param name="hostID">The host identifier.</param>
        private void UpdateDependingStatesByHost(int hostID)
        {
            // This wraps the single ID in an array so there is one code path for host and group
            // state updates.
            this.UpdateDependingStatesByHost(new[] { hostID });
        }

        /// <summary>
        /// Updates the depending states by host.
        /// </summary>
        /// <param name="hostIDs">The host identifier.</param>
        private void UpdateDependingStatesByHost(params int[] hostIDs)
        {
            hostIDs.ToList().ForEach(x => this.dataAccess.UpdateHostState(x));
            // The host states are updated first, and only then are the groups recalculated. This
            // order lets each group state reflect the fresh states of its hosts.
            hostIDs.Select(x => this.dataAccess.GetHost(x).HostGroupID).Distinct().ToList().ForEach(x => 
            {
                this.UpdateDependingStatesByHostGroup(x);
            });
        }

        /// <summary>
        /// Updates the depending states by host group.
        /// </summary>
        /// <param name="hostGroupID">The host group identifier.</param>
        private void UpdateDependingStatesByHostGroup(int hostGroupID)
        {
            this.hostGroupDataAccess.UpdateHostGroupState(hostGroupID);
        }

        /// <summary>
        /// Imports the hosts in the background.
        /// </summary>
        /// <param name="attributes">The host attributes.</param>
        /// <returns>
        /// The import host handle.
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="attributes" /> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException"><paramref name="attributes" /> is empty.</exception>
        public ImportHostHandle ImportHosts(IEnumerable<HostAttributes> attributes)
        {
            if (attributes == null)
            {
                throw new ArgumentNullException("attributes");
            }

            // Count() enumerates the sequence. The attributes are enumerated again for the limit
            // check and for the loop, so a lazy sequence would be evaluated three times.
            if (attributes.Count() <= 0)
            {
                throw new ArgumentException("Host import requires at least one host attributes", "attributes");
            }

            // The limit is checked for the whole batch before any handle is created. If it throws,
            // nothing is queued and no handle exists.
            this.validation.ValidateAddingANumberOfHost(attributes.Count());

            List<ImportHostResult> importHostResults = new List<ImportHostResult>();
            List<HostImportItem> hostsToAdd = new List<HostImportItem>();

            foreach (HostAttributes hostAttributes in attributes)
            {
                ImportHostResult importHostResult = new ImportHostResult
                {
                    HostID = 0,
                    ImportHostActionState = ImportHostActionState.Pending,
                    ImportHostAction = ImportHostAction.None,
                    ErrorMessage = string.Empty
                };

                HostImportItem hostImportItem = new HostImportItem { HostAttributes = hostAttributes, ImportHostResult = importHostResult };

                importHostResults.Add(importHostResult);
                hostsToAdd.Add(hostImportItem);
            }

            ImportHostHandle handle = new ImportHostHandle
            {
                ID = Guid.NewGuid(),
                StartTime = DateTime.UtcNow,
                ImportHostResults = importHostResults
            };

            // The handle list is shared by all request threads using this manager, so every access
            // takes this lock. Handles are never removed, so the list grows for as long as the
            // manager lives.
            lock (this.importHostHandles)
            {
                this.importHostHandles.Add(handle);
            }

            // The empty-input check above means this is always true here.
            if (hostsToAdd.Count > 0)
            {
                // The task is not awaited, so ImportHosts returns the handle at once and callers poll
                // it for progress.
                Task.Factory.StartNew(() => this.HandleAddHosts(hostsToAdd));
            }

            return handle;
        }

        /// <summary>
        /// Gets a reference to the import host handle.
        /// </summary>
        /// <param name="handleID">The handle ID.</param>
        /// <returns>
        /// The import host handle.
        /// </returns>
        public ImportHostHandle GetImportHostHandle(Guid handleID)
        {
            Log.Debug("GetImportHostHandle");
            lock (this.importHostHandles)
            {
                ImportHostHandle executedHandle = this.importHostHandles.Find(x => x.ID == handleID);
                if (executedHandle == null)
                {
                    // An unknown or foreign handle ID is reported as an ArgumentException, not as
                    // a NetCim exception.
                    throw new ArgumentException("Unknown handleID");
                }

                Log.Debug("GetImportDeviceHandle done");
                return executedHandle;
            }
        }

        /// <summary>
        /// Gets the host synchronize summary state.
        /// </summary>
        /// <returns>the host sync summary state.</returns>
        public HostSyncSummaryState GetHostSyncSummaryState()
        {
            try
            {
                // The default take of 1000 limits only the items returned. The counts used below
                // come from NumItemsFiltered and NumItemsTotal.
                ListResult<Host> syncPendingHosts = this.dataAccess.ListHosts(filter: new HostFilter { ConfigChanged = true });

                Dictionary<HostSyncState, int> hostSyncStates = new Dictionary<HostSyncState, int>();
                hostSyncStates.Add(HostSyncState.NotSynchronized, syncPendingHosts.NumItemsFiltered);
                // Synchronized is derived as the total minus the pending count. For example, 50
                // hosts in total with 12 matching the ConfigChanged filter gives 12 NotSynchronized
                // and 38 Synchronized.
                hostSyncStates.Add(HostSyncState.Synchronized, syncPendingHosts.NumItemsTotal - syncPendingHosts.NumItemsFiltered);

                return new HostSyncSummaryState { Categories = hostSyncStates };
            }
            catch (NetCimException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new NetCimException("An unexpected exception occurred while calculation the host sync summary state.", e);
            }
        }

        /// <summary>
        /// Class HostImportItem.
        /// </summary>
        private struct HostImportItem
        {
            /// <summary>
            /// Gets or sets the host attributes.
            /// </summary>
            /// <value>The host attributes.</value>
            public HostAttributes HostAttributes { get; set; }

            /// <summary>
            /// Gets or sets the import host result.
            /// </summary>
            /// <value>The import host result.</value>
            public ImportHostResult ImportHostResult { get; set; }
        }
    }
}
