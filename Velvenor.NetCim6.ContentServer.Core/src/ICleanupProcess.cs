using System.Collections.Generic;

namespace Velvenor.NetCim6.ContentServer.Core
{
	/// <summary>
	/// クリーンアッププロセスのインターフェースです。
	/// </summary>
	public interface ICleanupProcess
	{
		/// <summary>
		/// 実行します。
		/// </summary>
		/// <param name="packageIDsToKeep">保持するパッケージIDの一覧</param>
		void Exec(IEnumerable<string> packageIDsToKeep);
	}
}
