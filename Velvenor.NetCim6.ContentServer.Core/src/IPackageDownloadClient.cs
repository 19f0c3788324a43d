using Velvenor.NetCim6.Common.PackageManagement;

namespace Velvenor.NetCim6.ContentServer.Core
{
    /// <summary>配布パッケージダウンロードクライアントのインターフェース。</summary>
    public interface IPackageDownloadClient
    {
        /// <summary>開始します。</summary>
        void Start();

        /// <summary>停止します。</summary>
        void Stop();

        /// <summary>リフレッシュします。</summary>
        void Refresh();
    }

    /// <summary>パッケージのダウンロード完了を通知するハンドラです。</summary>
    /// <param name="distributedPackage">配布されるパッケージの情報</param>
    /// <param name="errorMessage">エラー内容</param>
    public delegate void PackageDownloadCompletedHandler(DistributedPackage distributedPackage, string errorMessage);

    /// <summary>パッケージのダウンロード開始を通知するハンドラです。</summary>
    /// <param name="distributedPackage">配布されるパッケージの情報</param>
    public delegate void PackageDownloadStartedHandler(DistributedPackage distributedPackage);
}
