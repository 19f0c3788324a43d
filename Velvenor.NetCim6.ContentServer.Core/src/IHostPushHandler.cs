using System.Collections.Generic;
using Velvenor.NetCim6.ContentServer.Common.HostPushManagement;

namespace Velvenor.NetCim6.ContentServer.Core
{
	/// <summary>
	/// ホストプッシュ処理のインターフェースです。
	/// </summary>
	internal interface IHostPushHandler
	{
		/// <summary>
		/// ホストプッシュを実行します。
		/// </summary>
		/// <param name="hostPushConfigurations">ホストプッシュ設定の一覧</param>
		void PushHosts(IEnumerable<HostPushConfiguration> hostPushConfigurations);
	}
}
