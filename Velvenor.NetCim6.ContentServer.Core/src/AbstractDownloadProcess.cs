using Velvenor.NetCim6.Common.PackageManagement;

namespace Velvenor.NetCim6.ContentServer.Core
{
    /// <summary>
    /// One delivery at a time: Exec brackets DoExec with PackageStarted and PackageCompleted, and Cancel hands on
    /// to DoCancel.
    /// </summary>
    public abstract class AbstractDownloadProcess
    {
        public event PackageDownloadStartedHandler PackageStarted;

        public event PackageDownloadCompletedHandler PackageCompleted;

        public int Progress { get; protected set; }

        /// <summary>
        /// Returns the error message of the delivery, null or empty on success.
        /// </summary>
        public string Exec(DistributedPackage distributedPackage)
        {
            this.Progress = 0;
            this.PackageStarted?.Invoke(distributedPackage);

            string errorMessage = this.DoExec(distributedPackage);

            this.PackageCompleted?.Invoke(distributedPackage, errorMessage);
            return errorMessage;
        }

        public void Cancel()
        {
            this.DoCancel();
        }

        protected abstract string DoExec(DistributedPackage distributedPackage);

        protected abstract void DoCancel();
    }
}
