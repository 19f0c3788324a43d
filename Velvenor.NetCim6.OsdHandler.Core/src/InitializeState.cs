using System.IO;
using System;
using System.Linq;
using System.Reflection;
using Velvenor.NetCim6.OsdHandler.BufferedLogging;
using log4net;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// First state: reads the SMBIOS GUID, finds the netCIM root directory and picks the next state
    /// from whether local data exists.
    /// </summary>
    public class InitializeState : AbstractState
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public InitializeState()
            : base(State.Initialize)
        {
        }

        protected override AbstractState DoNext(IHandlerEnvironment environment)
        {
            AbstractState nextState;
            try
            {
                environment.ScriptEnvironment.Init(environment.WindowsRegistryHelper, environment.ExecContext);
                environment.SMBiosGuid = environment.ScriptEnvironment.GetSMBiosGuid();

                string netCimRootDirectoryPath = string.Empty;
                // Under WinPE the drives are searched for the marker file, first at the drive root
                // as used for VHD boot, then under Windows\netCIM as used for native boot; the
                // first match wins.
                if (environment.ExecContext == ExecContext.WinPE)
                {
                    Log.Debug("Searching for netCIM root directory.");

                    Func<string, string> createSearchPath = (drive) => Path.Combine(drive, @"NetCimRoot.dat");
                    var netCimRootDirectoryDrives = environment.FileSystemHelper.ListDrives();
                    if (netCimRootDirectoryDrives.Any())
                    {
                        foreach (string netCimRootDirectoryDrive in netCimRootDirectoryDrives)
                        {
                            string netCimRootFilePath = createSearchPath(netCimRootDirectoryDrive);
                            if (environment.FileSystemHelper.FileExists(netCimRootFilePath))
                            {
                                netCimRootDirectoryPath = netCimRootDirectoryDrive;
                                Log.DebugFormat("Found netCIM root directory: {0}.", netCimRootDirectoryPath);
                                break;
                            }
                        }

                        if (String.IsNullOrEmpty(netCimRootDirectoryPath))
                        {
                            string netCimRootDirectoryFilename = @"Windows\netCIM";

                            Func<string, string> createSearchPathForNativeBoot = (drive) => Path.Combine(drive, netCimRootDirectoryFilename, @"NetCimRoot.dat");
                            Log.Debug("netCIM root directory not found for VHD boot configuration. Searching with native boot configuration.");
                            foreach (string netCimRootDirectoryDrive in netCimRootDirectoryDrives)
                            {
                                string netCimRootFilePath = createSearchPathForNativeBoot(netCimRootDirectoryDrive);
                                if (environment.FileSystemHelper.FileExists(netCimRootFilePath))
                                {
                                    netCimRootDirectoryPath = Path.Combine(netCimRootDirectoryDrive, netCimRootDirectoryFilename);
                                    Log.DebugFormat("Found netCIM root directory: {0}.", netCimRootDirectoryPath);
                                    break;
                                }
                            }
                        }
                    }
                }

                // If no marker is found, or outside WinPE, the volume configuration script
                // supplies the paths instead.
                if (!String.IsNullOrEmpty(netCimRootDirectoryPath))
                {
                    environment.NetCimRootDirectoryPath = netCimRootDirectoryPath;
                }
                else
                {
                    Log.Debug("netCIM root directory not found. Using LoadVolumeConfiguration script.");

                    environment.FirmwareType = environment.ScriptEnvironment.GetFirmwareType(environment.ExecContext);
                    VolumeConfiguration volumeConfiguration = environment.ScriptEnvironment.LoadVolumeConfiguration(environment.FirmwareType, environment.ExecContext);
                    environment.BootVolumeRootPath = volumeConfiguration.BootVolumeRootPath;
                    environment.NetCimVolumeRootPath = volumeConfiguration.NetCimVolumeRootPath;
                    environment.NetCimRootDirectoryPath = volumeConfiguration.NetCimRootDirectoryPath;
                    environment.NetCimRootDirectoryRealPath = volumeConfiguration.NetCimRootDirectoryRealPath;
                }

                // The storage root must be set before any later state reads or writes the stored
                // job.
                environment.StorageManager.SetRootPath(environment.ConfigDirectoryPath);

                string logPath = Path.Combine(Environment.ExpandEnvironmentVariables("%SYSTEMROOT%"), "NetCim", "Log", "OsdHandler.sdf");
                environment.LogAgent.AddLogSource(logPath, new SqlCeLogSource(logPath, false));

                if (environment.FileSystemHelper.DirectoryExists(environment.NetCimRootDirectoryPath))
                {
                    // Outside WinPE only numbered backups are loaded, leaving out the live
                    // OsdHandler.sdf that was already added above.
                    string pattern = environment.ExecContext == ExecContext.WinPE ? "OsdHandler*.sdf" : "OsdHandler_*.sdf";
                    foreach (string file in environment.FileSystemHelper.GetFiles(environment.LogDirectoryPath, pattern))
                    {
                        environment.LogAgent.AddLogSource(file, new SqlCeLogSource(file, true));
                    }

                    // Existing root means a deployment exists to restore; otherwise the full job
                    // is fetched.
                    nextState = new RestoreDataState();
                }
                else
                {
                    nextState = new GetFullDeploymentJobState();
                }
            }
            catch (Exception exception)
            {
                Log.Error("InitializeState failed", exception);
                nextState = new ClosingState(new Error { Message = "InitializeState failed", Exception = exception });
            }

            // Logging starts only with a known GUID; RestoreDataState is left to start it.
            if (!(nextState is RestoreDataState) && environment.SMBiosGuid != Guid.Empty)
            {
                environment.LogAgent.Start(environment.SMBiosGuid);
            }

            return nextState;
        }
    }
}
