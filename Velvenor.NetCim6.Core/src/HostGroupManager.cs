using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HostGroupManagement;
using Velvenor.NetCim6.DataAccess;

namespace Velvenor.NetCim6.Core
{
    /// <summary>
    /// Provides management methods for host groups.
    /// </summary>
    internal class HostGroupManager : IHostGroupManager
    {
        /// <summary>
        /// Logger is keyed by this class's type.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IHostGroupValidation validation;
        private readonly IHostGroupDataAccess hostGroupDataAccess;
        private readonly IHostGroupBroadcastAddressDataAccess hostGroupBroadcastAddressDataAccess;

        /// <summary>
        /// Initializes a new instance of the <see cref="HostGroupManager"/> class.
        /// </summary>
        /// <param name="hostGroupDataAccess">The host group DAC.</param>
        /// <param name="contentServerReader">The content server reader.</param>
        /// <param name="deploymentSequenceReader">The deployment sequence reader.</param>
        /// <param name="hostReader">The host reader.</param>
        /// <param name="hostGroupBroadcastAddressDataAccess">The Host Group Broadcast Address DAC.</param>
        /// <exception cref="System.ArgumentNullException">
        /// hostGroupDataAccess
        /// or
        /// contentServerReader
        /// or
        /// deploymentSequenceReader
        /// or
        /// hostReader
        /// or
        /// hostGroupBroadcastAddressDataAccess
        /// </exception>
        public HostGroupManager(IHostGroupDataAccess hostGroupDataAccess, IContentServerReader contentServerReader, IDeploymentSequenceReader deploymentSequenceReader, IHostReader hostReader, IHostGroupBroadcastAddressDataAccess hostGroupBroadcastAddressDataAccess)
        {
            // Each argument is checked before the validation object is built, so
            // HostGroupValidation receives only non-null readers.
            if (hostGroupDataAccess == null)
            {
                throw new ArgumentNullException("hostGroupDataAccess");
            }
            if (contentServerReader == null)
            {
                throw new ArgumentNullException("contentServerReader");
            }
            if (deploymentSequenceReader == null)
            {
                throw new ArgumentNullException("deploymentSequenceReader");
            }
            if (hostReader == null)
            {
                throw new ArgumentNullException("hostReader");
            }
            if (hostGroupBroadcastAddressDataAccess == null)
            {
                throw new ArgumentNullException("hostGroupBroadcastAddressDataAccess");
            }

            // Validation is built here rather than injected; the host group data access is passed
            // in as its host group reader.
            this.validation = new HostGroupValidation(hostGroupDataAccess, deploymentSequenceReader, contentServerReader, hostReader);
            this.hostGroupDataAccess = hostGroupDataAccess;
            this.hostGroupBroadcastAddressDataAccess = hostGroupBroadcastAddressDataAccess;
        }




        #region Methods: HostGroup


        /// <summary>
        /// Returns host groups which met the given filter settings.
        /// </summary>
        /// <param name="filter">Filter settings that specifies which host groups should be listed.</param>
        /// <param name="orderDefinitions">defines the order of the host groups.</param>
        /// <param name="skip">The number of host groups to skip (order is specified by orderDefinitions).</param>
        /// <param name="take">The number of host groups to take.</param>
        /// <returns>
        /// A ListResult containing the items as well as the total number of existing items and the number of matching (filtered) items.
        /// </returns>
        public ListResult<HostGroup> ListHostGroups(HostGroupFilter filter = null, IEnumerable<OrderDefinition<HostGroupPropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
        {
            try
            {
                // Only NetCimDataAccessException passes through unchanged; other exceptions are
                // wrapped in a generic NetCimException.
                return hostGroupDataAccess.ListHostGroups(filter, orderDefinitions, skip, take);
            }
            catch (NetCimDataAccessException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }


        /// <summary>
        /// Returns a specific HostGroup.
        /// </summary>
        /// <param name="id">The unique identifier of the HostGroup.</param>
        /// <returns>
        /// The HostGroup, if found; otherwise, throws Exception.
        /// </returns>
        public HostGroup GetHostGroup(int id)
        {
            try
            {
                validation.ValidateGetHostGroup(id);

                return hostGroupDataAccess.GetHostGroup(id);
            }
            catch (NetCimException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }

        /// <summary>
        /// Adds a new HostGroup.
        /// </summary>
        /// <param name="attributes">The HostGroup's attributes.</param>
        /// <returns>
        /// The unique identifier of the newly created HostGroup.
        /// </returns>
        public int AddHostGroup(HostGroupAttributes attributes)
        {
            // A null check happens before the try block, so a null argument surfaces as
            // ArgumentNullException rather than being wrapped.
            if (attributes == null)
            {
                throw new ArgumentNullException("attributes");
            }

            try
            {
                validation.ValidateAddHostGroup(attributes);
                // The group row has to exist before its state can be updated, which is why the add
                // comes first.
                int hostGroupID = hostGroupDataAccess.AddHostGroup(attributes);
                // If this state update throws, the group has already been added and remains stored
                // even though the caller gets an exception.
                this.UpdateDependingStatesByHostGroup(hostGroupID);
                return hostGroupID;
            }
            catch (NetCimException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }



        }

        /// <summary>
        /// Updates an existing HostGroup.
        /// </summary>
        /// <param name="id">The unique identifier of the HostGroup.</param>
        /// <param name="attributes">The HostGroup's attributes.</param>
        /// <returns>
        /// <c>true</c> if the host group was updated; otherwise, <c>false</c>.
        /// </returns>
        public bool UpdateHostGroup(int id, HostGroupAttributes attributes)
        {
            if (attributes == null)
            {
                throw new ArgumentNullException("attributes");
            }
            try
            {
                // Unlike AddHostGroup, an update does not recompute the group's state afterwards.
                validation.ValidateUpdateHostGroup(id, attributes);

                return hostGroupDataAccess.UpdateHostGroup(id, attributes);
            }
            catch (NetCimException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }

        /// <summary>
        /// Deletes an existing HostGroup.
        /// </summary>
        /// <param name="id">The unique identifier of the HostGroup.</param>
        public void DeleteHostGroup(int id)
        {
            try
            {
                // Validation refuses deletion while the group still contains hosts, so the delete
                // runs only on empty groups.
                validation.ValidateDeleteHostGroup(id);

                hostGroupDataAccess.DeleteHostGroup(id);
            }
            catch (NetCimException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }

        /// <summary>
        /// Updates all depending states of host groups changed.
        /// </summary>
        /// <param name="hostGroupID">The unique identifier of the HostGroup.</param>
        private void UpdateDependingStatesByHostGroup(int hostGroupID)
        {
            // The state is computed by the data access layer from the stored group, so this must
            // run after the row is saved.
            this.hostGroupDataAccess.UpdateHostGroupState(hostGroupID);
        }
        #endregion

        #region Methods: HostGroupBroadcastAddress

        /// <summary>
        /// Adds a new HostGroupBroadcastAddress.
        /// </summary>
        /// <param name="attributes">The HostGroupBroadcastAddress's attributes.</param>
        /// <param name="hostGroupID">The host group ID.</param>
        /// <returns>The unique identifier of the newly created HostGroupBroadcastAddress.</returns>
        public int AddHostGroupBroadcastAddress(HostGroupBroadcastAddressAttributes attributes, int hostGroupID)
        {
            try
            {
                // Broadcast address calls skip business validation entirely; input errors surface
                // only as data access exceptions.
                return hostGroupBroadcastAddressDataAccess.AddHostGroupBroadcastAddress(attributes, hostGroupID);
            }
            catch (NetCimDataAccessException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }

        /// <summary>
        /// Deletes an existing HostGroupBroadcastAddress.
        /// </summary>
        /// <param name="id">The unique identifier of the HostGroupBroadcastAddress.</param>
        public void DeleteHostGroupBroadcastAddress(int id)
        {
            try
            {
                hostGroupBroadcastAddressDataAccess.DeleteHostGroupBroadcastAddress(id);
            }
            catch (NetCimDataAccessException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }

        /// <summary>
        /// Returns HostGroupBroadcastAddresses which met the given filter settings.
        /// </summary>
        /// <param name="filter">Filter settings that specifies which HostGroupBroadcastAddresses should be listed.</param>
        /// <param name="orderDefinitions">The order definitions.</param>
        /// <param name="skip">The number of HostGroupBroadcastAddresses to skip (order is specified by orderDefinitions).</param>
        /// <param name="take">The number of HostGroupBroadcastAddresses to take.</param>
        /// <returns>
        /// A ListResult containing the items as well as the total number of existing items and the number of matching (filtered) items.
        /// </returns>
        public ListResult<HostGroupBroadcastAddress> ListHostGroupBroadcastAddresses(HostGroupBroadcastAddressFilter filter, IEnumerable<OrderDefinition<HostGroupBroadcastAddressPropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
        {
            try
            {
                // The filter has no default value here, unlike ListHostGroups, so callers must
                // pass one explicitly.
                return hostGroupBroadcastAddressDataAccess.ListHostGroupBroadcastAddresses(filter, orderDefinitions, skip, take);
            }
            catch (NetCimDataAccessException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }

        /// <summary>
        /// Changes the state of HostGroupBroadcastAddress.
        /// </summary>
        /// <param name="id">The unique identifier of the HostGroupBroadcastAddress.</param>
        /// <param name="enabled">if set to <c>true</c> enable the HostGroupBroadcastAddress; Disable if set to <c>false</c>.</param>
        public void SetHostGroupBroadcastAddressEnabledState(int id, bool enabled)
        {
            try
            {
                hostGroupBroadcastAddressDataAccess.SetHostGroupBroadcastAddressEnabledState(id, enabled);
            }
            catch (NetCimDataAccessException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }

        /// <summary>
        /// Consolidates host group broadcast addresses.
        /// </summary>
        /// <param name="hostGroupID">The host group identifier.</param>
        public void ConsolidateHostGroupBroadcastAddresses(int hostGroupID)
        {
            try
            {
                // Consolidation happens entirely in the data access layer; this method only maps
                // exceptions onto the product's own types.
                hostGroupBroadcastAddressDataAccess.ConsolidateHostGroupBroadcastAddresses(hostGroupID);
            }
            catch (NetCimDataAccessException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }
        #endregion

    }
}
