using Velvenor.NetCim6.Agent.Common;

namespace Velvenor.NetCim6.ContentServer.Core
{
	/// <summary>
	/// エージェントアクセスのファクトリラッパーインターフェースです。
	/// </summary>
	internal interface IHostAgentProxyFactory
	{
		/// <summary>
		/// エージェントアクセスを生成して返却します。
		/// </summary>
		IAgentServer CreateAgentProxy(string serverName);
	}
}
