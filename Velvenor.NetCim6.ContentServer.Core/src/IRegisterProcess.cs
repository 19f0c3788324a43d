namespace Velvenor.NetCim6.ContentServer.Core
{
	/// <summary>
	/// 登録プロセスのインターフェースです。
	/// </summary>
	public interface IRegisterProcess
	{
		/// <summary>
		/// 実行します。
		/// </summary>
		/// <param name="contentServerName">コンテンツサーバー名</param>
		void Exec(string contentServerName);
	}
}
