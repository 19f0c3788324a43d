/*
 * Plain property bag grouping one host's ID and name with its sequence names, network interfaces
 * and content servers; it holds no logic or validation.
 */
using Velvenor.NetCim6.Common.ContentServerManagement;
using Velvenor.NetCim6.Common.HostManagement;
using System.Collections.Generic;

namespace Velvenor.NetCim6.DataAccess
{
	public class HostNetworkInformation
	{
		public int HostID { get; set; }

		public string HostName { get; set; }

		public IEnumerable<string> HostSequenceNames { get; set; }

		public IEnumerable<NetworkInterface> NetworkInterfaces { get; set; }

		public IEnumerable<ContentServer> ContentServers { get; set; }
	}
}
