using Velvenor.NetCim6.Common.PackageManagement;

namespace Velvenor.NetCim6.ContentServer.Core
{
	/// <summary>
	/// パッケージ管理でアクセスするメソッドを提供します。
	/// </summary>
	public interface IPackageManagerAccess
	{
		/// <summary>
		/// パッケージのリソース概要を返却します。
		/// </summary>
		/// <param name="packageID">パッケージID</param>
		/// <param name="revision">リビジョン</param>
		/// <returns>リソース概要を返却します。</returns>
		ResourceSummary GetPackageResourceSummary(string packageID, int revision);
	}
}
