/*
 * Builds the queries that limit host groups, hosts, host jobs, network interfaces and host group
 * broadcast addresses to those the current user may see. Every query chains on the host group
 * query: hosts are filtered by the IDs of accessible host groups, and jobs and interfaces by the
 * IDs of accessible hosts. The results stay IQueryable on the caller's context, so the filters
 * combine into one database query when the caller runs it.
 */
using System.Linq;
using System.Security.Claims;
using Velvenor.NetCim6.Entities;

namespace Velvenor.NetCim6.DataAccess
{
    partial class PermissionDataAccess
    {
        #region IRuntimePermissionReader

        /// <summary>
        /// All host groups when a profile of the current user grants access to all of them,
        /// otherwise those granted by a host group permission of the user's profiles.
        /// </summary>
        public IQueryable<HostGroup> GetAccessibleHostGroups(NetCimEntities context)
        {
            if (HasUserAccessToAllHostGroups())
            {
                return context.HostGroup;
            }
            // ToList fixes the SIDs from the current principal's claims once, before they are used
            // inside the query expression.
            var sids = GetSids(ClaimsPrincipal.Current.Claims).ToList();
            return context.HostGroup.Where(hostGroup => hostGroup.HostGroupPermission.Any(permission => sids.Contains(permission.PermissionProfile.SID)));
        }

        public IQueryable<Host> GetAccessibleHosts(NetCimEntities context)
        {
            // The ID selection is not run here; it becomes a subquery of the host query.
            var hostGroupIDs = GetAccessibleHostGroups(context).Select(hostGroup => hostGroup.ID);
            return context.Host.Where(host => hostGroupIDs.Contains(host.HostGroupID));
        }

        public IQueryable<HostJob> GetAccessibleHostJobs(NetCimEntities context)
        {
            var hostIDs = GetAccessibleHosts(context).Select(host => host.ID);
            return context.HostJob.Where(hostJob => hostIDs.Contains(hostJob.HostID));
        }

        public IQueryable<NetworkInterface> GetAccessibleNetworkInterfaces(NetCimEntities context)
        {
            var hostIDs = GetAccessibleHosts(context).Select(host => host.ID);
            return context.NetworkInterface.Where(networkInterface => hostIDs.Contains(networkInterface.HostID));
        }

        public IQueryable<HostGroupBroadcastAddress> GetAccessibleHostGroupBroadcastAddresses(NetCimEntities context)
        {
            var hostGroupIDs = GetAccessibleHostGroups(context).Select(hostGroup => hostGroup.ID);
            return context.HostGroupBroadcastAddress.Where(address => hostGroupIDs.Contains(address.HostGroupID));
        }

        #endregion
    }
}
