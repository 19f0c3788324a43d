/*
 * Tracks how many bytes each file has received against a fixed total, and turns that into a 0–100
 * percentage and a bytes-per-second estimate. UpdateFile and RemoveFile change the per-file counts
 * under a lock on the dictionary. They queue an event only when the whole-number percentage
 * changes, or on the first update. A background task started by Start takes events from that queue
 * and raises DownloadProgressChanged off the caller's thread. Stop or Dispose cancels and waits
 * for that task, and events still queued at cancellation are dropped without being raised.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using log4net;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    internal class DownloadProgressManager : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly long totalBytesToDownload;
        private readonly Dictionary<string, long> files;
        /// <summary>
        /// Starts at -1 so the first update or removal always queues an event.
        /// </summary>
        private int lastProgress;
        private readonly BlockingCollection<DownloadProgressChangedEventArgs> eventQueue;
        private Task task;
        private CancellationTokenSource cancellationTokenSource;
        private long totalBytesReceived;
        private long lastTotalBytesReceived;
        private long bytesPerSecond;
        private DateTime? lastTimeStamp;

        public event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;

        public DownloadProgressManager(long totalBytesToDownload)
        {
            this.totalBytesToDownload = totalBytesToDownload;

            files = new Dictionary<string, long>();
            lastProgress = -1;

            eventQueue = new BlockingCollection<DownloadProgressChangedEventArgs>();
            task = null;
            cancellationTokenSource = null;

            totalBytesReceived = 0;
            lastTotalBytesReceived = 0;
            bytesPerSecond = 0;
            lastTimeStamp = null;
        }

        ~DownloadProgressManager()
        {
            Dispose(false);
        }

        /// <summary>
        /// Callers hold the lock on files. The current per-file counts are summed, so removing a
        /// file lowers the result. A sum above the total clamps to 100, and otherwise the value is
        /// truncated: 999 of 1000 bytes gives 99, not 100.
        /// </summary>
        private int GetProgress()
        {
            var curBytesToDownload = files.Values.Sum();

            if (curBytesToDownload > totalBytesToDownload)
                return 100;

            return (int)(((double)curBytesToDownload / totalBytesToDownload) * 100);
        }

        public void UpdateFile(string fileName, long bytesReceived, string transferMethod)
        {
            lock (files)
            {
                var curTimeStamp = DateTime.UtcNow;

                // Names differing only in case share one entry.
                var normalizedFileName = fileName.ToUpper();

                long dwDeltaDwBytes = 0L; //additional bytes received since the last progress update event

                // bytesReceived is cumulative per file, so only the difference counts toward the
                // total: reports of 400 then 700 add 300. A smaller second value makes the delta
                // negative and lowers the total.
                if (files.ContainsKey(normalizedFileName))
                {
                    var prevBytesReceived = files[normalizedFileName];
                    files[normalizedFileName] = bytesReceived;
                    dwDeltaDwBytes = bytesReceived - prevBytesReceived;
                }
                else
                {
                    files.Add(normalizedFileName, bytesReceived);
                    dwDeltaDwBytes = bytesReceived;
                }

                totalBytesReceived += dwDeltaDwBytes; //incl. additional bytes received since the last progress update event

                if (lastTimeStamp != null)
                {
                    // we already received a couple of progress updates before

                    if (curTimeStamp >= lastTimeStamp.Value.AddSeconds(1))
                    {
                        //ca. 1 second since last calc
                        var tsInterval = curTimeStamp - lastTimeStamp.Value;
                        var fCorrectionFactor = 1000.0 / tsInterval.TotalMilliseconds;
                        bytesPerSecond = (long)(fCorrectionFactor * (totalBytesReceived - lastTotalBytesReceived));
                        lastTotalBytesReceived = totalBytesReceived;

                        lastTimeStamp = curTimeStamp;
                    }
                }
                else
                {
                    //first calc after download started
                    bytesPerSecond = 0;
                    // The first update only sets the baseline, so its event reports a rate of 0.
                    lastTotalBytesReceived = totalBytesReceived;

                    lastTimeStamp = curTimeStamp;
                }

                var newProgress = GetProgress();

                if (lastProgress < 0 || newProgress != lastProgress)
                {
                    lastProgress = newProgress;

                    var args = new DownloadProgressChangedEventArgs(newProgress, transferMethod, bytesPerSecond);
                    eventQueue.Add(args);
                }
            }
        }

        public bool RemoveFile(string fileName, string transferMethod)
        {
            lock (files)
            {
                var normalizedFileName = fileName.ToUpper();
                // Unknown names return false and queue nothing. A removed file's bytes leave the
                // percentage but stay in totalBytesReceived, so the rate is unaffected.
                var retVal = files.Remove(normalizedFileName);

                if (retVal)
                {
                    var newProgress = GetProgress();

                    if (lastProgress < 0 || newProgress != lastProgress)
                    {
                        lastProgress = newProgress;

                        var args = new DownloadProgressChangedEventArgs(newProgress,
                                                                        transferMethod,
                                                                        bytesPerSecond);

                        eventQueue.Add(args);
                    }
                }

                return retVal;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Start()
        {
            // Calling Start again while the task exists does nothing.
            if (task != null) return;

            cancellationTokenSource = new CancellationTokenSource();
            var ct = cancellationTokenSource.Token;

            task = Task.Factory.StartNew(() => this.Execute(ct), ct);
        }

        public void Stop(TimeSpan timeout)
        {
            var tmpTimeout = (int)timeout.TotalMilliseconds;

            // Polls every 100 ms for the handler task to empty the queue. A zero or negative
            // timeout goes straight to Stop.
            while (eventQueue.Any() && tmpTimeout > 0)
            {
                Thread.Sleep(100);
                tmpTimeout -= 100;
            }

            Stop();
        }

        public void Stop()
        {
            if (task != null)
            {
                cancellationTokenSource.Cancel();

                // Waiting here means Execute has exited, so no handler call happens after Stop
                // returns.
                task.Wait();
                task.Dispose();
                task = null;

                cancellationTokenSource.Dispose();
                cancellationTokenSource = null;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // The finalizer path does nothing, so without Dispose or Stop the background task
            // keeps running.
            if (!disposing) return;

            Stop();
            files.Clear();
        }

        private void Execute(CancellationToken ct)
        {
            var cancel = false;

            while (!cancel)
            {
                DownloadProgressChangedEventArgs args = null;
                try
                {
                    // Blocks until an event arrives or cancellation is requested. Other exceptions
                    // are swallowed and the loop tries again.
                    args = eventQueue.Take(ct);
                }
                catch (OperationCanceledException)
                {
                    cancel = true;
                }
                catch (Exception)
                {
                }

                // Handlers run on the background task, one event at a time, in queue order.
                if (args != null && DownloadProgressChanged != null)
                    DownloadProgressChanged(this, args);
            }

            //cancel was requested, but queue could contain further progress events, which were added after we checked the cancel flag last time
            while (eventQueue.Any())
            {
                eventQueue.Take();
            }
        }
    }
}
