using System.Net;
using Velvenor.NetCim6.ContentServer.Common.HostPushManagement;

namespace Velvenor.NetCim6.ContentServer.Core
{
	/// <summary>
	/// ネットワークに関するヘルパーメソッドを提供します。
	/// </summary>
	internal interface INetworkHelper
	{
		/// <summary>
		/// 指定したサブネット上のホストを起動します。
		/// </summary>
		/// <param name="macAddress">MACアドレス</param>
		/// <param name="subnetAddress">サブネットアドレス</param>
		/// <param name="port">ポート</param>
		void WakeUp(MacAddress macAddress, IPAddress subnetAddress, int port = 9);
	}
}
