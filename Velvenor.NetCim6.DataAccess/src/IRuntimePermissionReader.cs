using System.Linq;
using Velvenor.NetCim6.Entities;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// Limits entity queries to what the current user may access; the caller passes in and owns the
    /// context.
    /// </summary>
    public interface IRuntimePermissionReader
    {
        /// <summary>
        /// Gets the accessible <see cref="HostGroup"/>s for the current user.
        /// </summary>
        /// <returns>All the <see cref="HostGroup"/>s current user can access.</returns>
        IQueryable<HostGroup> GetAccessibleHostGroups(NetCimEntities context);

        /// <summary>
        /// Gets the accessible <see cref="Host"/>s for the current user.
        /// </summary>
        /// <returns>All the <see cref="Host"/>s current user can access.</returns>
        IQueryable<Host> GetAccessibleHosts(NetCimEntities context);

        /// <summary>
        /// Gets the accessible <see cref="HostJob"/>s for the current user.
        /// </summary>
        /// <returns>All the <see cref="HostJob"/>s current user can access.</returns>
	    IQueryable<HostJob> GetAccessibleHostJobs(NetCimEntities context);

        /// <summary>
        /// Gets the accessible <see cref="NetworkInterface"/>s for the current user.
        /// </summary>
        /// <returns>All the <see cref="NetworkInterface"/>s current user can access.</returns>
        IQueryable<NetworkInterface> GetAccessibleNetworkInterfaces(NetCimEntities context);

        /// <summary>
        /// Returns a query, so the caller can filter it further before it runs.
        /// </summary>
        IQueryable<HostGroupBroadcastAddress> GetAccessibleHostGroupBroadcastAddresses(NetCimEntities context);
        
        /// <summary>
        /// When true, the user's access is not narrowed by host group.
        /// </summary>
        bool HasUserAccessToAllHostGroups();

        /// <summary>
        /// Counts hosts with no filter passed in.
        /// </summary>
        int GetHostCount();
    }
}
