using System.Collections.Generic;
using Velvenor.NetCim6.Common.PackageManagement;

namespace Velvenor.NetCim6.ContentServer.Core
{
	/// <summary>
	/// 配布パッケージ管理でアクセスするメソッドを提供します。
	/// </summary>
	public interface IDistributedPackageManagerAccess
	{
		/// <summary>
		/// 状態をリセットします。
		/// </summary>
		/// <param name="contentServerName">コンテンツサーバー名</param>
		void ResetDistributedPackages(string contentServerName);

		/// <summary>
		/// 次に配信を行う配布パッケージを取得します。
		/// </summary>
		DistributedPackage NextPendingDistributedPackage(string contentServerName);

		/// <summary>
        /// 配布パッケージ状態を [Started] 開始に設定します。
		/// </summary>
		/// <param name="distributedPackage">配布パッケージ</param>
		/// <returns>true は成功、false は失敗を表します。</returns>
		bool SetDistributedPackageStarted(DistributedPackage distributedPackage);

		/// <summary>
        /// 配布パッケージ状態を [Completed] 完了に設定します。
		/// </summary>
		/// <param name="distributedPackage">配布パッケージ</param>
		/// <param name="errorMessage">エラー内容</param>
		/// <returns>true は成功、false は失敗を表します。</returns>
		bool SetDistributedPackageCompleted(DistributedPackage distributedPackage, string errorMessage);

		/// <summary>
        /// 指定した状態を配布パッケージ状態に更新します。
		/// </summary>
		/// <param name="distributedPackageID">配布パッケージID</param>
		/// <param name="progress">進捗状況</param>
		/// <param name="requiredState">求められる配布状態</param>
		/// <returns>true は成功、false は失敗を表します。</returns>
		bool UpdateDistributedPackageState(int distributedPackageID, int progress, PackageDistributionState requiredState);

		/// <summary>
		/// 配布パッケージがキャンセルまたは配布が不要であるか検査します。
		/// </summary>
		/// <param name="distributedPackage">配布パッケージ</param>
		/// <returns>true はあり、false はなしを表します。</returns>
		bool CheckDistributedPackageCanceledOrObsolete(DistributedPackage distributedPackage);

		/// <summary>
		/// パッケージIDの一覧を取得します。
		/// </summary>
		/// <param name="contentServerName">コンテンツサーバー名</param>
		/// <returns>パッケージIDの一覧</returns>
		List<string> ListPackageIDs(string contentServerName);

		/// <summary>
        /// 配布パッケージを追加します。
		/// </summary>
		/// <param name="contentServerName">コンテンツサーバー名</param>
		/// <param name="packageIDs">追加するパッケージIDの一覧</param>
		void AddDistributedPackages(string contentServerName, IEnumerable<string> packageIDs);
	}
}
