namespace Velvenor.NetCim6.Agent.Core
{
    using System;
    using System.Reflection;

    using log4net;

    using Velvenor.PowerShell.Execution;

    /// <summary>
    /// Each operation runs one named PowerShell script under scriptPath with a typed environment
    /// object and the same environment variable name. Every failure is logged and rethrown to the
    /// caller.
    /// </summary>
    public class ScriptEnvironment : IScriptEnvironment, IGetSMBiosGuid, ISetTemporaryBootSequence, IMountDataPartition
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly string scriptPath;

        private const string scriptEnvironmentVariableName = "NetCimScriptEnvironment";

        public ScriptEnvironment(string scriptPath)
        {
            this.scriptPath = scriptPath;
        }

        public Guid GetSMBiosGuid()
        {
            try
            {
                Log.DebugFormat("Enter {0}", MethodBase.GetCurrentMethod().Name);

                using (var script = new Script<GetSMBiosGuidEnvironment, string>(scriptPath, "GetSMBiosGuid.ps1", scriptEnvironmentVariableName))
                {
                    var environment = new GetSMBiosGuidEnvironment();
                    string output = script.Execute(environment);

                    Log.InfoFormat("{0} completed successfully", MethodBase.GetCurrentMethod().Name);
                    // The script output must parse as a GUID. Otherwise a FormatException is
                    // logged and rethrown.
                    return Guid.Parse(output);
                }
            }
            catch (Exception exception)
            {
                Log.Error(string.Format("{0} failed", MethodBase.GetCurrentMethod().Name), exception);
                throw;
            }
        }

        public void SetTemporaryBootSequence(string sequenceName)
        {
            try
            {
                Log.DebugFormat("Enter {0}", MethodBase.GetCurrentMethod().Name);
                using (var script = new Script<SetTemporaryBootSequenceEnvironment>(scriptPath, "SetTemporaryBootSequence.ps1", scriptEnvironmentVariableName))
                {
                    var environment = new SetTemporaryBootSequenceEnvironment
                    {
                        OSName = sequenceName,
                        ScriptPath = scriptPath
                    };

                    script.Execute(environment);
                }

                Log.InfoFormat("{0} completed successfully", MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception exception)
            {
                Log.Error(string.Format("{0} failed", MethodBase.GetCurrentMethod().Name), exception);

                throw;
            }
        }

        public void MountDataPartition(string filePath, string volumePath, string driveLetter)
        {
            try
            {
                Log.DebugFormat("Enter {0}", MethodBase.GetCurrentMethod().Name);

                using (var script = new Script<MountDataPartitionEnvironment>(scriptPath, "MountDataPartition.ps1", scriptEnvironmentVariableName))
                {
                    var environment = new MountDataPartitionEnvironment
                    {
                        DataPartitionFilePath = filePath,
                        DataPartitionVolumePath = volumePath,
                        DataPartitionDriveLetter = driveLetter,
                        ScriptPath = scriptPath
                    };

                    // Path, volume path and drive letter are passed through unchanged, and nulls
                    // are not checked here.
                    script.Execute(environment);

                    Log.InfoFormat("{0} completed successfully", MethodBase.GetCurrentMethod().Name);
                }
            }
            catch (Exception exception)
            {
                Log.Error(string.Format("{0} failed", MethodBase.GetCurrentMethod().Name), exception);

                throw;
            }
        }
    }
}
