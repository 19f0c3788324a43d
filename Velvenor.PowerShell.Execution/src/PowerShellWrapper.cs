/*
 * Runs a PowerShell script in a runspace created for that one call, with an environment object
 * exposed to the script as a named variable, and returns the pipeline output. Run opens the
 * runspace, optionally changes its location, sets preference variables and the environment
 * variable, and loosens the execution policy for the process with a separate invocation. It then
 * starts the script asynchronously and waits up to the timeout. While the script runs, four
 * DataAdded handlers forward verbose, debug, warning and error records to log4net, and nothing is
 * kept after a call returns.
 */
using log4net;
using System;
using System.Linq;
using System.Reflection;
using System.Management.Automation;
using System.Management.Automation.Runspaces;

namespace Velvenor.PowerShell.Execution
{
    /// <summary>
    /// Wraps powershell execution.
    /// </summary>
    internal class PowerShellWrapper<T> : IDisposable where T : IEmptyEnvironment
    {
        #region Fields

        /// <summary>
        /// One logger per class, named after the declaring type.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Object handed to every script run by this wrapper; the script sees it under
        /// environmentVariableName.
        /// </summary>
        private T environment;
        private readonly string environmentVariableName;

        #endregion

        #region Construction

        /// <summary>
        /// ctor
        /// </summary>
        public PowerShellWrapper(T environment, string environmentVariableName)
        {
            this.environment = environment;
            this.environmentVariableName = environmentVariableName;
        }

        #endregion


        #region IDisposable

        /// <summary>
        /// Empty because each Run creates and disposes its own runspace and PowerShell instances,
        /// so no resource is held between calls.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Runs the specified powershell script and returns the result object.
        /// </summary>
        public PSDataCollection<PSObject> Run(string script, int cancelTimeout, string workingDirectory = null)
        {
            try
            {
                Log.Debug("Enter Run");
                Log.DebugFormat("WorkingDirectory='{0}'", workingDirectory);

                // A new runspace per call means variables, location and functions set by one
                // script never carry over into the next.
                using (var runspace = RunspaceFactory.CreateRunspace())
                {
                    runspace.Open();
                    if (!string.IsNullOrEmpty(workingDirectory))
                    {
                        // Applied before any script runs, so relative paths in the script resolve
                        // against workingDirectory; null or empty keeps the runspace default.
                        runspace.SessionStateProxy.Path.SetLocation(workingDirectory);
                    }

                    // By default all verbose, debug, and warning messages are lost. By setting these variable the streams are set to persist in the PowerShell object associated
                    // with the current Runspace.
                    runspace.SessionStateProxy.SetVariable("VerbosePreference", "Continue");
                    runspace.SessionStateProxy.SetVariable("DebugPreference", "Continue");
                    // Makes the caller's object a session variable; for example, with the name
                    // "Context" the script reads it as $Context.
                    runspace.SessionStateProxy.SetVariable(environmentVariableName, environment);
                    using (var scriptInvoker = System.Management.Automation.PowerShell.Create())
                    {
                        scriptInvoker.Runspace = runspace;
                        // Runs on the same runspace before the user script, so the process-scoped
                        // policy is in force when the script executes; its output is discarded.
                        scriptInvoker.AddScript("Set-ExecutionPolicy -ExecutionPolicy Unrestricted -Scope Process -Force").Invoke();

                        using (var powerShell = System.Management.Automation.PowerShell.Create())
                        {
                            powerShell.Runspace = runspace;
                            powerShell.AddScript(script);

                            var psObjects = new PSDataCollection<PSObject>();

                            // Handlers are attached before BeginInvoke so that records written
                            // early in the script are also logged.
                            powerShell.Streams.Verbose.DataAdded += Verbose_DataAdded;
                            powerShell.Streams.Debug.DataAdded += Debug_DataAdded;
                            powerShell.Streams.Error.DataAdded += Error_DataAdded;
                            powerShell.Streams.Warning.DataAdded += Warning_DataAdded;

                            var handle = powerShell.BeginInvoke();

                            // A negative timeout waits without limit; otherwise the value is in
                            // seconds, so 30 becomes a 30000 ms wait. Zero does not wait at all,
                            // so the call times out unless the script has already finished.
                            var hasCompletedInTime = cancelTimeout < 0 ? handle.AsyncWaitHandle.WaitOne() : handle.AsyncWaitHandle.WaitOne(cancelTimeout * 1000);

                            // On timeout EndInvoke is skipped, the pipeline is stopped and a
                            // TimeoutException is thrown so the caller can tell the script did not
                            // finish.
                            if (hasCompletedInTime)
                            {
                                // Only reached after the wait has finished, so EndInvoke does not
                                // block here.
                                psObjects = powerShell.EndInvoke(handle);
                            }
                            else
                            {
                                powerShell.Stop();
                                throw new TimeoutException(string.Format("PowerShell script did not complete within {0} seconds", cancelTimeout));
                            }

                            // A Failed state means the pipeline ended with a terminating error,
                            // which is logged and thrown as is. Non-terminating errors only reach
                            // Error_DataAdded and do not fail the call.
                            if (powerShell.InvocationStateInfo.State == PSInvocationState.Failed)
                            {
                                Log.Error("Error while running powershell script", powerShell.InvocationStateInfo.Reason);
                                throw powerShell.InvocationStateInfo.Reason;
                            }

                            return psObjects;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Every failure, including the timeout, is logged here and rethrown unchanged, so
                // the caller still sees the original exception type.
                Log.Error("Run failed", e);
                throw;
            }
        }

        #endregion

        #region Private Methods

        private void Warning_DataAdded(object sender, DataAddedEventArgs e)
        {
            // e.Index points at the record that was just added to the collection raising the
            // event.
            var streamObject = (sender as PSDataCollection<WarningRecord>).ElementAt(e.Index);
            Log.Warn(streamObject.Message);
        }

        private void Error_DataAdded(object sender, DataAddedEventArgs e)
        {
            var streamObject = (sender as PSDataCollection<ErrorRecord>).ElementAt(e.Index);
            // Only the exception message of the error record is logged, not its position in the
            // script.
            Log.Error(streamObject.Exception.Message);
        }

        private void Debug_DataAdded(object sender, DataAddedEventArgs e)
        {
            var streamObject = (sender as PSDataCollection<DebugRecord>).ElementAt(e.Index);
            Log.Debug(streamObject.Message);
        }

        private void Verbose_DataAdded(object sender, DataAddedEventArgs e)
        {
            var streamObject = (sender as PSDataCollection<VerboseRecord>).ElementAt(e.Index);
            // Verbose records are logged at Info level, one level above debug records.
            Log.Info(streamObject.Message);
        }

        #endregion
    }
}
