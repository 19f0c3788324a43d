/*
 * Runs a content server's download loop on one dedicated thread. Each round registers package
 * directories found on disk, downloads pending deliveries one at a time, cleans up local packages,
 * and then waits for the check interval. During a download, the download process raises
 * PackageStarted and PackageCompleted. These set and clear currentDistributedPackage, and start
 * and stop a timer that reports progress every response interval. The loop thread, the timer
 * thread and Refresh's task share currentDistributedPackage under lock(this), and share terminated
 * and interruptTimeout as volatile flags.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using cscommon = Velvenor.NetCim6.ContentServer.Common;
using log4net;
using Velvenor.NetCim6.Common.PackageManagement;

namespace Velvenor.NetCim6.ContentServer.Core
{
    public class PackageDownloadClient : IPackageDownloadClient
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly string contentServerName;
        private readonly TimeSpan checkInterval;
        private readonly TimeSpan responseInterval;
        private readonly IDistributedPackageManagerAccess distributedPackageManager;
        private readonly AbstractDownloadProcess downloadProcess;
        private readonly ICleanupProcess cleanupProcess;
        private readonly IRegisterProcess registerProcess;
        /// <summary>
        /// Each tick switches the timer off and turns it back on only after a successful report.
        /// </summary>
        private readonly System.Timers.Timer timer;

        /// <summary>
        /// Exists only while Start waits for the thread to begin, and is disposed and set back to
        /// null afterwards.
        /// </summary>
        private ManualResetEvent eventStarted;
        /// <summary>
        /// Set by Stop, and checked by the loop, Download, Cleanup and Wait.
        /// </summary>
        private volatile bool terminated;
        /// <summary>
        /// Set by Refresh to end the current Wait early, and cleared by Wait.
        /// </summary>
        private volatile bool interruptTimeout;
        private Thread thread;
        /// <summary>
        /// The delivery being downloaded right now, or null. It is guarded by lock(this).
        /// </summary>
        private DistributedPackage currentDistributedPackage;

        public PackageDownloadClient(string contentServerName, TimeSpan checkInterval, TimeSpan responseInterval, IDistributedPackageManagerAccess distributedPackageManager, AbstractDownloadProcess downloadProcess, ICleanupProcess cleanupProcess, IRegisterProcess registerProcess)
        {
            if (string.IsNullOrEmpty(contentServerName))
            {
                throw new ArgumentException("contentServerName is null or empty");
            }

            if (distributedPackageManager == null)
            {
                throw new ArgumentNullException("distributedPackageManager");
            }

            if (downloadProcess == null)
            {
                throw new ArgumentNullException("downloadProcess");
            }

            if (cleanupProcess == null)
            {
                throw new ArgumentNullException("cleanupProcess");
            }

            if (registerProcess == null)
            {
                throw new ArgumentNullException("registerProcess");
            }

            this.contentServerName = contentServerName;
            this.checkInterval = checkInterval;
            this.responseInterval = responseInterval;
            this.distributedPackageManager = distributedPackageManager;

            this.downloadProcess = downloadProcess;
            // These events are the only thing that starts and stops the progress timer.
            this.downloadProcess.PackageStarted += new PackageDownloadStartedHandler(this.PackageStarted);
            this.downloadProcess.PackageCompleted += new PackageDownloadCompletedHandler(this.PackageCompleted);

            this.cleanupProcess = cleanupProcess;
            this.registerProcess = registerProcess;

            // create and set up timer
            this.timer = new System.Timers.Timer();
            this.timer.Elapsed += this.TimerElapsed;
            this.timer.Interval = this.responseInterval.TotalMilliseconds;

            // initialize private members
            this.eventStarted = null;
            this.terminated = false;
            this.interruptTimeout = false;
            this.thread = null;
            this.currentDistributedPackage = null;
        }

        private void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            this.timer.Enabled = false;

            int distributedPackageID = 0;
            PackageDistributionState requiredState = PackageDistributionState.Distributing;

            // The ID and state are copied under the lock, and the server is called outside it, so
            // PackageCompleted does not wait on a slow call.
            lock (this)
            {
                if (this.currentDistributedPackage != null)
                {
                    distributedPackageID = this.currentDistributedPackage.ID;
                    requiredState = this.currentDistributedPackage.State;
                }
            }

            bool isCall = false;
            // An ID of 0 means no download is running. isCall then stays false, and the timer
            // stays off until the next PackageStarted.
            if (distributedPackageID > 0)
            {
                int progress = this.downloadProcess.Progress;
                isCall = this.distributedPackageManager.UpdateDistributedPackageState(distributedPackageID, progress, requiredState);

                // A failed report, for example when the server cannot be reached, cancels the
                // running download.
                if (!isCall)
                {
                    this.downloadProcess.Cancel();
                }
            }

            this.timer.Enabled = isCall;
        }

        private void PackageStarted(DistributedPackage distributedPackage)
        {
            lock (this)
            {
                this.currentDistributedPackage = distributedPackage;
            }

            // The first report comes one response interval after the download starts.
            this.timer.Start();
        }

        private void PackageCompleted(DistributedPackage distributedPackage, string errorMessage)
        {
            this.timer.Stop();

            lock (this)
            {
                this.currentDistributedPackage = null;
            }
        }

        public void Start()
        {
            if (this.thread == null)
            {
                Log.Debug("Start");

                this.eventStarted = new ManualResetEvent(false);

                this.terminated = false;
                this.thread = new Thread(this.Exec);
                this.thread.Start();
                // Exec signals before it calls ResetDistributedPackages, so Start returns while
                // the reset may still be running.
                this.eventStarted.WaitOne();

                this.eventStarted.Dispose();
                this.eventStarted = null;

                Log.Info("Started");
            }
        }

        public void Stop()
        {
            if (this.thread != null)
            {
                Log.Debug("Stop");

                // Cancelling first lets a running downloadProcess.Exec return, so the thread
                // reaches a terminated check and Join does not wait for the whole package.
                this.downloadProcess.Cancel();

                this.terminated = true;
                this.thread.Join();
                this.thread = null;

                Log.Info("Stopped");
            }
        }

        private void Register()
        {
            this.registerProcess.Exec(this.contentServerName);
        }

        private void Download()
        {
            // -1 matches no real ID on the first pass.
            int oldDistributedPackageID = -1;
            DistributedPackage distributedPackage = this.distributedPackageManager.NextPendingDistributedPackage(this.contentServerName);
            // The loop also ends when the server returns the same delivery twice in a row, for
            // example when SetDistributedPackageStarted failed and left it Sequenced. That
            // delivery is tried again in the next round.
            while (!this.terminated && distributedPackage != null && oldDistributedPackageID != distributedPackage.ID)
            {
                if (this.distributedPackageManager.SetDistributedPackageStarted(distributedPackage))
                {
                    string errorMessage = this.downloadProcess.Exec(distributedPackage);
                    // Runs whether or not the download succeeded. A non-empty errorMessage marks
                    // the delivery Failed.
                    this.distributedPackageManager.SetDistributedPackageCompleted(distributedPackage, errorMessage);
                }

                oldDistributedPackageID = distributedPackage.ID;
                distributedPackage = this.distributedPackageManager.NextPendingDistributedPackage(this.contentServerName);
            }
        }

        private void Cleanup()
        {
            if (!this.terminated)
            {
                var packageIDs = this.distributedPackageManager.ListPackageIDs(this.contentServerName);
                // Null (a listing failure) and an empty list both skip cleanup, so a server error
                // cannot lead to every local package being deleted.
                if ((packageIDs != null) && (packageIDs.Count > 0))
                {
                    this.cleanupProcess.Exec(packageIDs);
                }
                else
                {
                    Log.WarnFormat("No packages received for content server '{0}'. Assuming this is due to a wrong configuration, cleanup will be skipped and no packages will be deleted.", this.contentServerName);
                }
            }
        }

        /// <summary>
        /// Sleeps in 200 ms steps so Stop or Refresh is noticed within 200 ms. For example, a 60
        /// second check interval gives up to 300 steps, and an interval of zero or less does not
        /// wait at all. A Refresh that came during the round ends the wait at once.
        /// </summary>
        private void Wait()
        {
            int interval = (int)this.checkInterval.TotalMilliseconds;

            while (!this.interruptTimeout && !this.terminated && interval > 0)
            {
                const int sleeptime = 200;
                Thread.Sleep(sleeptime);
                interval -= sleeptime;
            }

            this.interruptTimeout = false;
        }

        private void Exec()
        {
            this.eventStarted.Set();
            // Runs once for each Start, before the first round.
            this.distributedPackageManager.ResetDistributedPackages(this.contentServerName);
            while (!this.terminated)
            {
                // Register adds packages found on disk to the server before Download asks for
                // pending deliveries.
                this.Register();
                this.Download();
                this.Cleanup();
                this.Wait();
            }
        }

        public void Refresh()
        {
            Task task = new Task(() =>
                {
                    bool isCancel = false;
                    // The lock is held during the server call, so PackageCompleted cannot clear
                    // currentDistributedPackage in the middle of the check and waits instead.
                    lock (this)
                    {
                        if (this.currentDistributedPackage != null)
                        {
                            isCancel = this.distributedPackageManager.CheckDistributedPackageCanceledOrObsolete(this.currentDistributedPackage);
                        }
                    }

                    if (isCancel)
                    {
                        this.downloadProcess.Cancel();
                    }
                });
            task.Start();

            // Set at once, without waiting for the task, so Wait ends within 200 ms and the next
            // round starts.
            this.interruptTimeout = true;
        }
    }
}
