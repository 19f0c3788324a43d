namespace Velvenor.NetCim6.ContentServer.Core
{
	/// <summary>
	/// ダウンロードのインターフェースです。
	/// </summary>
	internal interface IDownload
	{
		/// <summary>
		/// ダウンロードを開始します。
		/// </summary>
		void Start();

		/// <summary>
		/// ダウンロードをキャンセルします。
		/// </summary>
		void Cancel();

		/// <summary>
		/// 進捗状況を取得します。
		/// </summary>
		/// <returns>0-100 までを返します。</returns>
		int GetProgress();
	}
}
