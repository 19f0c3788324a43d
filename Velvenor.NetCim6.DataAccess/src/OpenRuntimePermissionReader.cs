using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Entities;
using System;
using System.Linq;
using System.Reflection;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// A permission reader for products that do not support permissions.
    /// </summary>
    /// <remarks>
    /// This reader is an example of how a reader can be implemented to make all kind of permission constraint checks. In this case,
    /// all checks are open, but it would not be difficult to make it more restrictive.
    /// </remarks>
    internal class OpenRuntimePermissionReader : IRuntimePermissionReader
    {
        /// <summary>
        /// The logger is named after this class.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Every Get method returns the whole table without filtering, because every host, group,
        /// job and address is accessible.
        /// </summary>
        public IQueryable<HostGroup> GetAccessibleHostGroups(NetCimEntities context)
        {
            return context.HostGroup;
        }

        public IQueryable<Host> GetAccessibleHosts(NetCimEntities context)
        {
            return context.Host;
        }

        public IQueryable<HostJob> GetAccessibleHostJobs(NetCimEntities context)
        {
            return context.HostJob;
        }

        public IQueryable<NetworkInterface> GetAccessibleNetworkInterfaces(NetCimEntities context)
        {
            return context.NetworkInterface;
        }

        public IQueryable<HostGroupBroadcastAddress> GetAccessibleHostGroupBroadcastAddresses(NetCimEntities context)
        {
            return context.HostGroupBroadcastAddress;
        }

        /// <summary>
        /// Always true, since this reader never restricts access.
        /// </summary>
        public bool HasUserAccessToAllHostGroups()
        {
            return true;
        }

        /// <summary>
        /// Counts all hosts, because the accessible set is the whole table. Opens its own context.
        /// </summary>
        public int GetHostCount()
        {
            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    return GetAccessibleHosts(context).Count();
                }
            }
            catch (System.Exception ex)
            {
                Log.Error("Error while reading number of hosts.", ex);
                throw new NetCimDataAccessException("Error while reading number of hosts.", ex);
            }
        }
    }
}
