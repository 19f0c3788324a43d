/*
 * Runs a caller-supplied operation repeatedly until it succeeds, for derived service clients. Exec
 * and the first ExecFunc allow a fixed number of attempts with a fixed pause between them, both
 * set once in the constructor; the other ExecFunc retries until a deadline instead. Every variant
 * returns or finishes on the first call that does not throw, and after the last failure rethrows
 * the most recent exception.
 */
using System;
using System.Threading;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    public abstract class AbstractClient
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private int numRetry;
        private int retryInterval;

        /// <summary>
        /// numRetry is the total number of attempts, not extra attempts after the first, so one
        /// means a single try; retryInterval is in milliseconds, and zero or negative means no
        /// pause.
        /// </summary>
        protected AbstractClient(int numRetry, int retryInterval)
        {
            if (numRetry < 1)
            {
                throw new ArgumentException("Minimum value for numRetry is one");
            }
            this.numRetry = numRetry;
            this.retryInterval = retryInterval;
        }

        protected void Exec(Action action)
        {
            // rem counts the attempts still left after this one. Example: numRetry 3 and
            // retryInterval 500 give three calls with rem 2, 1, 0 and two 500 ms sleeps, so no
            // sleep follows the final failure.
            int rem = this.numRetry - 1;
            Exception lastException = null;

            for (; rem >= 0; rem--)
            {
                try
                {
                    action();
                    // Done at the first success
                    return;
                }
                catch (Exception ex)
                {
                    lastException = ex;
                }

                if (rem > 0)
                {
                    Log.InfoFormat("Wait '{0}' milliseconds and retry again", retryInterval);
                    if (retryInterval > 0)
                    {
                        Thread.Sleep(retryInterval);
                    }
                }
            }
            if (lastException != null)
            {
                throw lastException;
            }
            else
            {
                throw new TimeoutException("No result during retries");
            }
        }

        protected T ExecFunc<T>(Func<T> function)
        {
            int rem = numRetry - 1;
            Exception lastException = null;

            for (; rem >= 0; rem--)
            {
                try
                {
                    T result = function();
                    // Return first success result
                    return result;
                }
                catch (Exception ex)
                {
                    lastException = ex;
                }

                if (rem > 0)
                {
                    Log.InfoFormat("Wait '{0}' milliseconds and retry again", retryInterval);
                    if (retryInterval > 0)
                    {
                        Thread.Sleep(retryInterval);
                    }
                }
            }
            if (lastException != null)
            {
                throw lastException;
            }
            else
            {
                throw new TimeoutException("No result during retries");
            }
        }

        /// <summary>
        /// Uses its own retryInterval argument rather than the constructor value, and ignores
        /// numRetry. The pause also follows the last failed call before the deadline check, and a
        /// zero or negative timeout makes no call at all and throws TimeoutException.
        /// </summary>
        protected T ExecFunc<T>(Func<T> function, int retryInterval, TimeSpan timeout)
        {
            var deadline = DateTime.UtcNow.Add(timeout);
            Exception lastException = null;

            while (DateTime.UtcNow < deadline)
            {
                try
                {
                    T result = function();
                    // Return first success result
                    return result;
                }
                catch (Exception ex)
                {
                    lastException = ex;
                }

                Log.InfoFormat("Wait '{0}' milliseconds and retry again", retryInterval);
                if (retryInterval > 0)
                {
                    Thread.Sleep(retryInterval);
                }
            }

            if (lastException != null)
            {
                throw lastException;
            }
            else
            {
                throw new TimeoutException("No result during retries");
            }
        }
    }
}
