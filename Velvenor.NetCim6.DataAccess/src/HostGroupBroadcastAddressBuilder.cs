/*
 * Converts broadcast address rows between the stored entity form, which keeps the address as raw
 * bytes, and the shared model form, which uses IPAddress.
 */
using System.Net;

using Velvenor.NetCim6.Common.HostGroupManagement;

namespace Velvenor.NetCim6.DataAccess
{
	internal static class HostGroupBroadcastAddressBuilder
	{
		public static HostGroupBroadcastAddress CreateHostGroupBroadcastAddress(Entities.HostGroupBroadcastAddress entity)
		{
			return new HostGroupBroadcastAddress
			{
				ID = entity.ID,
				CreationTime = entity.CreationTime,
				BroadcastAddress = new IPAddress(entity.BroadcastAddress),
				HostGroupID = entity.HostGroupID,
				Enabled = entity.Enabled,
				UserDefined = entity.UserDefined
			};
		}

		/// <summary>
		/// New entities get the current UTC time as CreationTime and take UserDefined from the
		/// caller rather than from the attributes; ID is left unset.
		/// </summary>
		public static Entities.HostGroupBroadcastAddress CreateHostGroupBroadcastAddressEntity(IHostGroupBroadcastAddressAttributes broadcastAddress, int hostGroupID, bool userDefined)
		{
			return new Entities.HostGroupBroadcastAddress
			{
				BroadcastAddress = broadcastAddress.BroadcastAddress.GetAddressBytes(),
				HostGroupID = hostGroupID,
				Enabled = broadcastAddress.Enabled,
				UserDefined = userDefined,
				CreationTime = System.DateTime.UtcNow
			};
		}
	}
}
