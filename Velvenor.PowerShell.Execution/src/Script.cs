/*
 * Loads PowerShell script text, either from a file or passed inline, and runs it through a
 * PowerShellWrapper with a caller-supplied environment object. The base class discards the
 * script's output. The derived class turns the output into a ResultType, either by casting the
 * first output object or through a caller-supplied converter. Each Execute call builds its own
 * wrapper, so one instance can be executed many times, while the script text is fixed at
 * construction.
 */
using log4net;
using System;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Management.Automation;

namespace Velvenor.PowerShell.Execution
{
    /// <summary>
    /// Executes powershell script that do not return a value
    /// </summary>
    public class Script<EnvironmentType> : IDisposable where EnvironmentType : IEmptyEnvironment
    {
        #region Fields

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Script text to run; it is read from the file once at construction, so later edits to
        /// that file do not affect this instance.
        /// </summary>
        internal string script;
        internal string environmentVariableName;

        #endregion

        public Script(string scriptPath, string scriptName, string environmentVariableName)
        {
            // Empty strings are rejected as well as null, both with ArgumentNullException.
            if (string.IsNullOrEmpty(scriptPath))
            {
                throw new ArgumentNullException("scriptPath");
            }
            if (string.IsNullOrEmpty(scriptName))
            {
                throw new ArgumentNullException("scriptName");
            }
            if (string.IsNullOrEmpty(environmentVariableName))
            {
                throw new ArgumentNullException("environmentVariableName");
            }

            // Throws FileNotFoundException before anything is stored, so a missing file means no
            // instance is created.
            script = GetScript(scriptPath, scriptName);
            this.environmentVariableName = environmentVariableName;
        }

        public Script(string script, string environmentVariableName)
        {
            if(string.IsNullOrEmpty(script))
            {
                throw new ArgumentNullException("script");
            }

            if(string.IsNullOrEmpty(environmentVariableName))
            {
                throw new ArgumentNullException("environmentVariableName");
            }

            this.script = script;
            this.environmentVariableName = environmentVariableName;
        }

        /// <summary>
        /// The default cancelTimeout of -1 waits for the script without limit, while a positive
        /// value is in seconds; whatever the script outputs is discarded.
        /// </summary>
        public void Execute(EnvironmentType environment, string workingDirectory = null, int cancelTimeout = -1)
        {
            try
            {
                Log.Debug("Enter Execute");
                using (var wrapper = new PowerShellWrapper<EnvironmentType>(environment, environmentVariableName))
                {
                    // After a timeout Run throws a TimeoutException, which is logged and rethrown below.
                    wrapper.Run(script, cancelTimeout, workingDirectory);          
                }
                // Logged only when Run returned, meaning the script finished in time and did not
                // fail.
                Log.Info("Execute completed successfully");
            }
            catch (Exception e)
            {
                Log.Error("Execute failed", e);
                throw;
            }
        }

        #region Private Methods

        /// <summary>
        /// Nothing to release, because the script is kept as a string and the wrapper is disposed
        /// inside Execute.
        /// </summary>
        public void Dispose()
        {   
        }

        private string GetScript(string scriptPath, string scriptName)
        {
            // Joined with the platform separator, so "scripts" and "deploy.ps1" give
            // scripts\deploy.ps1 on Windows; the combined path is also the message of the
            // FileNotFoundException.
            var sname = Path.Combine(scriptPath, scriptName);
            if (!File.Exists(sname))
            {
                throw new FileNotFoundException(sname);
            }

            return File.ReadAllText(sname);
        }

        #endregion
    }

    /// <summary>
    /// Executes powershell script and return a value.
    /// </summary>
    public class Script<EnvironmentType, ResultType> : Script<EnvironmentType> where EnvironmentType : IEmptyEnvironment where ResultType : class
    {
        #region Fields

        /// <summary>
        /// A separate logger, so messages from this class carry the derived type's name.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        public Script(string scriptPath, string scriptName, string environmentVariableName ) : base(scriptPath, scriptName, environmentVariableName)
        {
        }

        public Script(string script, string environmentVariableName) : base(script,environmentVariableName)
        {
        }

        /// <summary>
        /// Without convertFunction only the first output object counts, and any further objects are
        /// ignored.
        /// </summary>
        public ResultType Execute(EnvironmentType environment, string workingDirectory=null, int cancelTimeout=-1, Func<PSDataCollection<PSObject>,ResultType> convertFunction=null)
        {
            try
            {
                Log.Debug("Enter Execute");
                using (var wrapper = new PowerShellWrapper<EnvironmentType>(environment,environmentVariableName))
                {
                    var psoOutput = wrapper.Run(script, cancelTimeout, workingDirectory);
                    if (convertFunction == null)
                    {
                        if (psoOutput.Any())
                        {
                            // BaseObject unwraps the PSObject; a value that is not a ResultType
                            // becomes null here, for example a string output when ResultType is
                            // Hashtable.
                            var output = psoOutput[0].BaseObject as ResultType;
                            if (output != null)
                            {
                                Log.Info("Execute completed successfully");
                                return output;
                            }
                            // Wrong-typed output and missing output are both reported as
                            // ArgumentException, which the catch below logs and rethrows.
                            throw new ArgumentException(string.Format("Invalid script output '{0}'", psoOutput[0].BaseObject));
                        }
                        throw new ArgumentException("Output expected from script.");
                    }
                    else
                    {
                        // With a converter, the raw output is handed over unchecked.
                        return convertFunction(psoOutput);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Execute failed", e);
                throw;
            }
        }
    }
}
