/*
 * Wraps each operating system operation as a PowerShell script run. Every public method packs its
 * arguments into an environment object made for its script. It hands that object to Execute when
 * no result is needed, or to Query when the output must be parsed into a Guid, enum, bool, path or
 * VolumeConfiguration. Both helpers build a fresh Script for scriptPath and the script name,
 * dispose it after one run, and log entry, success and failure. Parsing done outside Query, as in
 * GetSMBiosGuid, fails only after the script has already been logged as successful.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Management.Automation;
    using System.Reflection;

    using log4net;

    using Velvenor.IO;
    using Velvenor.PowerShell.Execution;

    /// <summary>
    /// Each operation runs the script named after it under scriptPath, with its environment object
    /// under the variable NetCimScriptEnvironment. Scripts answer with strings; every failure is
    /// logged and rethrown to the caller.
    /// </summary>
    public class ScriptEnvironment : IScriptEnvironment
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string ScriptEnvironmentVariableName = "NetCimScriptEnvironment";

        private readonly string scriptPath;

        /// <summary>
        /// The path is stored as given. It is both the folder Script loads scripts from and the
        /// ScriptPath value handed to most environments.
        /// </summary>
        public ScriptEnvironment(string scriptPath)
        {
            this.scriptPath = scriptPath;
        }

        public void Init(IWindowsRegistryHelper windowsRegistryHelper, ExecContext execContext)
        {
            Execute("Init.ps1", new InitEnvironment { Context = execContext, ScriptPath = scriptPath });
        }

        public Guid GetSMBiosGuid()
        {
            // Guid.Parse throws when the script's answer is not a GUID. That happens outside
            // Query, so the log shows the script as completed.
            return Guid.Parse(Query("GetSMBiosGuid.ps1", new GetSMBiosGuidEnvironment()));
        }

        public FirmwareType GetFirmwareType(ExecContext execContext)
        {
            // Enum.Parse ignores case, so an answer that differs from a member name only in case
            // still maps to that member; any other text throws after Query has logged success.
            return (FirmwareType)Enum.Parse(typeof(FirmwareType), Query("GetFirmwareType.ps1", new GetFirmwareTypeEnvironment { Context = execContext, ScriptPath = scriptPath }), true);
        }

        public ComputerArchitecture GetComputerArchitecture()
        {
            // Parsed the same way as the firmware type, ignoring case; unknown text throws
            // ArgumentException.
            return (ComputerArchitecture)Enum.Parse(typeof(ComputerArchitecture), Query("GetComputerArchitecture.ps1", new GetComputerArchitectureEnvironment()), true);
        }

        /// <summary>
        /// The script answers with four lines: boot volume root, netCIM volume root, netCIM root
        /// directory and its real path.
        /// </summary>
        public VolumeConfiguration LoadVolumeConfiguration(FirmwareType firmwareType, ExecContext execContext)
        {
            var environment = new LoadVolumeConfigurationEnvironment { FirmwareType = firmwareType, Context = execContext, ScriptPath = scriptPath };
            return Query("LoadVolumeConfiguration.ps1", environment, output =>
            {
                // Each output object's BaseObject is cast with as, so a non-string item becomes
                // null but still counts toward the four lines.
                var lines = output.Select(x => x.BaseObject as string).ToList();
                // Exactly four items are required; three or five throw, and the message lists them
                // joined by commas.
                if (lines.Count != 4)
                {
                    throw new ArgumentException(string.Format("Invalid script output '{0}'", string.Join(", ", lines)));
                }

                // The lines are mapped by position only, so the script's output order is the
                // contract; swapping two lines would silently swap the paths.
                return new VolumeConfiguration
                {
                    BootVolumeRootPath = lines[0],
                    NetCimVolumeRootPath = lines[1],
                    NetCimRootDirectoryPath = lines[2],
                    NetCimRootDirectoryRealPath = lines[3]
                };
            });
        }

        public void PrepareDisk(FirmwareType firmwareType, bool nativeBootEnabled, int appleComputerFirstAvailablePartitionNumber)
        {
            Execute("PrepareDisk.ps1", new PrepareDiskEnvironment
            {
                FirmwareType = firmwareType,
                NativeBootEnabled = nativeBootEnabled,
                AppleComputerFirstAvailablePartitionNumber = appleComputerFirstAvailablePartitionNumber,
                ScriptPath = scriptPath
            });
        }

        public void CopyBinaries(string binDirectoryPath)
        {
            Execute("CopyBinaries.ps1", new CopyBinariesEnvironment { BinariesPath = binDirectoryPath, ScriptPath = scriptPath });
        }

        public void CopyBootMgrFiles(FirmwareType firmwareType, string bootVolumeRootPath, string osVolumeRootPath)
        {
            Execute("CopyBootMgrFiles.ps1", new CopyBootMgrFilesEnvironment { FirmwareType = firmwareType, BootVolumeRootPath = bootVolumeRootPath, OSVolumeRootPath = osVolumeRootPath, ScriptPath = scriptPath });
        }

        public string AttachVirtualOSDiskFile(string virtualOSPackagePath, int version, VirtualOSFileType virtualOSFileType, bool isReadonly)
        {
            // This shorter overload fixes the sequence ID at 0, which is how
            // PrepareOsdSequenceTask attaches the generalized disk.
            return AttachVirtualOSDiskFile(virtualOSPackagePath, version, 0, virtualOSFileType, isReadonly);
        }

        /// <summary>
        /// Answers the root path of the attached disk's volume.
        /// </summary>
        public string AttachVirtualOSDiskFile(string virtualOSPackagePath, int version, int sequenceID, VirtualOSFileType virtualOSFileType, bool isReadonly)
        {
            // The script's string answer is returned unchanged as the volume root path, with no
            // check or trimming here.
            return Query("AttachVirtualOSDiskFile.ps1", new AttachVirtualOSDiskFileEnvironment
            {
                VirtualOSPackagePath = virtualOSPackagePath,
                VirtualOSVersion = version,
                OsdSequenceID = sequenceID,
                Type = virtualOSFileType,
                ReadOnly = isReadonly,
                ScriptPath = scriptPath
            });
        }

        public void DetachVirtualOSDiskFile(string virtualOSPackagePath, int version, int sequenceID, VirtualOSFileType virtualOSFileType)
        {
            Execute("DetachVirtualOSDiskFile.ps1", new DetachVirtualOSDiskFileEnvironment
            {
                VirtualOSPackagePath = virtualOSPackagePath,
                VirtualOSVersion = version,
                OsdSequenceID = sequenceID,
                Type = virtualOSFileType,
                ScriptPath = scriptPath
            });
        }

        public void SetSystemStoreLocation(FirmwareType firmwareType, string bootVolumeRootPath)
        {
            Execute("SetSystemStoreLocation.ps1", new SetSystemStoreLocationEnvironment { FirmwareType = firmwareType, BootVolumeRootPath = bootVolumeRootPath, ScriptPath = scriptPath });
        }

        public void RecreateBcdStore(FirmwareType firmwareType, string bootVolumeRootPath)
        {
            Execute("RecreateBcdStore.ps1", new RecreateBcdStoreEnvironment { FirmwareType = firmwareType, BootVolumeRootPath = bootVolumeRootPath, ScriptPath = scriptPath });
        }

        public void CreateBootEntryWinPE(string bootImagePackageRealPath, FirmwareType firmwareType, bool isDefault)
        {
            Execute("CreateBootEntryWinPE.ps1", new CreateBootEntryWinPEEnvironment { BootImagePackageRealPath = bootImagePackageRealPath, FirmwareType = firmwareType, IsDefault = isDefault, ScriptPath = scriptPath });
        }

        public void CreateBootEntryWindows(FirmwareType firmwareType, string virtualOSPackageVersion, int version, int sequenceID, VirtualOSFileType virtualOSFileType, string name, Common.OSVersion osVersion, bool isDefault)
        {
            // FirmwareType, Type and OSVersion reach this script as ToString text rather than
            // typed values. NativeBootEnabled false selects the virtual disk variant, which is
            // addressed by package path, version and sequence ID.
            Execute("CreateBootEntryWindows.ps1", new CreateBootEntryWindowsEnvironment
            {
                FirmwareType = firmwareType.ToString(),
                VirtualOSPackagePath = virtualOSPackageVersion,
                VirtualOSVersion = version,
                OsdSequenceID = sequenceID,
                Type = virtualOSFileType.ToString(),
                Name = name,
                OSVersion = osVersion.ToString(),
                NativeBootEnabled = false,
                IsDefault = isDefault,
                ScriptPath = scriptPath
            });
        }

        public void CreateBootEntryWindows(FirmwareType firmwareType, string osVolumeRootPath, string name, Common.OSVersion osVersion, bool isDefault)
        {
            // The native boot overload leaves the package, version and sequence fields unset,
            // names the OS volume root instead, and sets NativeBootEnabled true.
            Execute("CreateBootEntryWindows.ps1", new CreateBootEntryWindowsEnvironment
            {
                FirmwareType = firmwareType.ToString(),
                OSVolumeRootPath = osVolumeRootPath,
                Name = name,
                OSVersion = osVersion.ToString(),
                NativeBootEnabled = true,
                IsDefault = isDefault,
                ScriptPath = scriptPath
            });
        }

        public void ConfigureBootMgr(int timeout)
        {
            Execute("ConfigureBootMgr.ps1", new ConfigureBootMgrEnvironment { Timeout = timeout, ScriptPath = scriptPath });
        }

        public void CleanupOSSetup()
        {
            Execute("CleanupOSSetup.ps1", new CleanupOSSetupEnvironment());
        }

        public void RemoveMountPoint(string mountPointPath)
        {
            Execute("RemoveMountPoint.ps1", new RemoveMountPointEnvironment { MountPointPath = mountPointPath, ScriptPath = scriptPath });
        }

        public void RemoveOSSetupHook(string osVolumeRootPath, bool mountRegistry)
        {
            Execute("RemoveOSSetupHook.ps1", new RemoveOSSetupHookEnvironment { OSVolumeRootPath = osVolumeRootPath, MountRegistry = mountRegistry, ScriptPath = scriptPath });
        }

        public void WriteSequenceTags(string osVolumeRootPath, string hostGroupName, int sequenceID, string sequenceName, bool sequenceCompleted, string virtualOSName, int virtualOSVersion,
            DateTime virtualOSVersionLastModified, bool virtualOSBoot, char? dataPartitionDriveLetter, string dataDiskDirectoryPath)
        {
            Execute("WriteSequenceTags.ps1", new WriteSequenceTagsEnvironment
            {
                OSVolumeRootPath = osVolumeRootPath,
                HostGroupName = hostGroupName,
                OsdSequenceID = sequenceID,
                OsdSequenceName = sequenceName,
                SequenceCompleted = sequenceCompleted,
                VirtualOSName = virtualOSName,
                VirtualOSVersion = virtualOSVersion,
                VirtualOSVersionLastModified = virtualOSVersionLastModified,
                VirtualOSBoot = virtualOSBoot,
                DataPartitionDriveLetter = dataPartitionDriveLetter,
                DataDiskDirectoryPath = dataDiskDirectoryPath,
                ScriptPath = scriptPath
            });
        }

        /// <summary>
        /// The work snapshot is made anew as a child of the sequence's customized disk, in the same
        /// disk format.
        /// </summary>
        public void RecreateWorkSnapshot(IFileSystemHelper fileSystemHelper, string virtualOSPackagePath, int version, int sequenceID)
        {
            // The customized disk is found through VirtualDiskHelper. A null result becomes
            // FileNotFoundException before any file is touched or any script runs.
            var customizedFilePath = VirtualDiskHelper.GetVirtualDiskPath(fileSystemHelper, virtualOSPackagePath, version, sequenceID, VirtualOSFileType.Customized);
            if (customizedFilePath == null)
            {
                throw new FileNotFoundException(string.Format("No customized disk of sequence {0} version {1} in '{2}'", sequenceID, version, virtualOSPackagePath));
            }

            // Only a .vhd extension, in any case, selects Vhd; anything else selects Vhdx. For
            // example, a parent ending in .VHD gives Vhd, and one ending in .vhdx gives Vhdx, so
            // the work disk follows the parent's format.
            var format = Path.GetExtension(customizedFilePath).Equals(".vhd", StringComparison.OrdinalIgnoreCase) ? VirtualHardDiskFormat.Vhd : VirtualHardDiskFormat.Vhdx;
            var workFilePath = Path.Combine(virtualOSPackagePath, VirtualDiskHelper.CreateVirtualDiskFileName(version, sequenceID, VirtualOSFileType.Work, format));
            // An existing work disk is deleted first, so the script creates its child on a free
            // path; the delete is not undone if the script then fails.
            if (fileSystemHelper.FileExists(workFilePath))
            {
                fileSystemHelper.DeleteFile(workFilePath);
            }

            Execute("RecreateWorkSnapshot.ps1", new RecreateWorkSnapshotEnvironment { CustomizedFilePath = customizedFilePath, WorkFilePath = workFilePath, ScriptPath = scriptPath });
        }

        public void RemoveSnapshots(string virtualOSPackagePath, int version, int sequenceID)
        {
            Execute("RemoveSnapshots.ps1", new RemoveSnapshotsEnvironment { VirtualOSPackagePath = virtualOSPackagePath, VirtualOSVersion = version, OsdSequenceID = sequenceID, ScriptPath = scriptPath });
        }

        public void RecreateDataVirtualDisk(string dataDiskDirectoryPath, string virtualOSPackagePath, int version, int sequenceID, int size)
        {
            // The size argument travels as MaximumSizeInGigaBytes, so it is read in gigabytes.
            Execute("RecreateDataVirtualDisk.ps1", new RecreateDataVirtualDiskEnvironment
            {
                DataDiskDirectoryPath = dataDiskDirectoryPath,
                VirtualOSPackagePath = virtualOSPackagePath,
                VirtualOSVersion = version,
                OsdSequenceID = sequenceID,
                MaximumSizeInGigaBytes = size,
                ScriptPath = scriptPath
            });
        }

        public void RemoveDataVirtualDisk(string dataDiskDirectoryPath, int sequenceID)
        {
            Execute("RemoveDataVirtualDisk.ps1", new RemoveDataVirtualDiskEnvironment { DataDiskDirectoryPath = dataDiskDirectoryPath, OsdSequenceID = sequenceID, ScriptPath = scriptPath });
        }

        public void SetTemporaryBootSequence(string sequenceName)
        {
            // The sequence name reaches the script under the name OSName.
            Execute("SetTemporaryBootSequence.ps1", new SetTemporaryBootSequenceEnvironment { OSName = sequenceName, ScriptPath = scriptPath });
        }

        public bool CheckBootImageStartedLocally()
        {
            // bool.Parse accepts only "True" or "False", ignoring case and surrounding white
            // space; any other answer throws after the script has been logged as successful.
            return bool.Parse(Query("CheckBootImageStartedLocally.ps1", new CheckBootImageStartedLocallyEnvironment { ScriptPath = scriptPath }));
        }

        public void ApplyDrivers(string driverCollectionPackagePath, string osVolumeRootPath, int osdSequenceID, string netCimLogPath, string netCimTempPath)
        {
            // The driver package path, target volume, sequence ID and the netCIM log and temp
            // folders are passed as given, with no checks here.
            Execute("ApplyDrivers.ps1", new ApplyDriversEnvironment
            {
                DriverCollectionPackagePath = driverCollectionPackagePath,
                OSVolumeRootPath = osVolumeRootPath,
                OSDSequenceID = osdSequenceID,
                NetCimLogPath = netCimLogPath,
                NetCimTempPath = netCimTempPath,
                ScriptPath = scriptPath
            });
        }

        public void ApplyVirtualOSImage(string netCimVolumeRootPath, string tempDirectoryPath, string logDirectoryPath, string netCimDirectoryPath)
        {
            // Used by PrepareOsdSequenceTask after CreateVirtualOSImage has captured the image
            // into the same temp directory.
            Execute("ApplyVirtualOSImage.ps1", new ApplyVirtualOSImageEnvironment
            {
                NetCimVolumeRootPath = netCimVolumeRootPath,
                NetCimTempPath = tempDirectoryPath,
                NetCimLogPath = logDirectoryPath,
                NetCimDirectoryPath = netCimDirectoryPath,
                ScriptPath = scriptPath
            });
        }

        public void CreateVirtualOSImage(string virtualOSOSVolumeRootPath, string tempDirectoryPath, string logDirectoryPath)
        {
            Execute("CreateVirtualOSImage.ps1", new CreateVirtualOSImageEnvironment { VirtualOSOSVolumeRootPath = virtualOSOSVolumeRootPath, NetCimTempPath = tempDirectoryPath, NetCimLogPath = logDirectoryPath, ScriptPath = scriptPath });
        }

        public void CreateCustomizedSnapshot(string virtualOSPackagePath, int version, int sequenceID)
        {
            // Makes the per-sequence customized disk that AttachVirtualOSDiskFile then opens with
            // the same package path, version and sequence ID.
            Execute("CreateCustomizedSnapshot.ps1", new CreateCustomizedSnapshotEnvironment { VirtualOSPackagePath = virtualOSPackagePath, VirtualOSVersion = version, OsdSequenceID = sequenceID, ScriptPath = scriptPath });
        }

        public void CreateNetCimMountPoint(string virtualOSOSVolumeRootPath, string netCimVolumeRootPath)
        {
            Execute("CreateNetCimMountPoint.ps1", new CreateNetCimMountPointEnvironment { VirtualOSOSVolumeRootPath = virtualOSOSVolumeRootPath, NetCimVolumeRootPath = netCimVolumeRootPath, ScriptPath = scriptPath });
        }

        public void ConfigureOSSetupScripts(string osVolumeRootPath)
        {
            Execute("ConfigureOSSetupScripts.ps1", new ConfigureOSSetupScriptsEnvironment { OSVolumeRootPath = osVolumeRootPath, ScriptPath = scriptPath });
        }

        public void ConfigurePagefile(string osVolumeRootPath)
        {
            Execute("ConfigurePagefile.ps1", new ConfigurePagefileEnvironment { OSVolumeRootPath = osVolumeRootPath, ScriptPath = scriptPath });
        }

        public void CopyUnattendFile(string unattendXmlFilePath, string hostName, IDictionary<string, string> variables, string osVolumeRootPath)
        {
            // The variables dictionary is handed to the script as is, together with the host name
            // and the unattend file path.
            Execute("CopyUnattendFile.ps1", new CopyUnattendFileEnvironment { UnattendXmlFilePath = unattendXmlFilePath, HostName = hostName, Variables = variables, OSVolumeRootPath = osVolumeRootPath });
        }

        /// <summary>
        /// Runs a script for its side effects only. The using block disposes the Script even when
        /// it fails. Every exception is logged with the script name and rethrown with a bare throw,
        /// which keeps the original stack trace.
        /// </summary>
        private void Execute<TEnvironment>(string scriptName, TEnvironment environment) where TEnvironment : IEmptyEnvironment
        {
            try
            {
                Log.DebugFormat("Enter {0}", scriptName);
                // A new Script is built for every call from scriptPath, the script name and the
                // environment variable name.
                using (var script = new Script<TEnvironment>(scriptPath, scriptName, ScriptEnvironmentVariableName))
                {
                    script.Execute(environment);
                }

                Log.InfoFormat("{0} completed successfully", scriptName);
            }
            catch (Exception exception)
            {
                Log.Error(string.Format("{0} failed", scriptName), exception);
                throw;
            }
        }

        private string Query<TEnvironment>(string scriptName, TEnvironment environment) where TEnvironment : IEmptyEnvironment
        {
            // A null convert function is passed, leaving the conversion of the output to a string
            // to Script itself.
            return Query<TEnvironment, string>(scriptName, environment, null);
        }

        /// <summary>
        /// TResult must be a reference type. The convert function runs inside script.Execute within
        /// the try block. A throwing converter, such as LoadVolumeConfiguration's line count check,
        /// is therefore logged as a failure of that script and rethrown.
        /// </summary>
        private TResult Query<TEnvironment, TResult>(string scriptName, TEnvironment environment, Func<PSDataCollection<PSObject>, TResult> convertFunction) where TEnvironment : IEmptyEnvironment where TResult : class
        {
            try
            {
                Log.DebugFormat("Enter {0}", scriptName);
                using (var script = new Script<TEnvironment, TResult>(scriptPath, scriptName, ScriptEnvironmentVariableName))
                {
                    var result = script.Execute(environment, convertFunction: convertFunction);
                    // Success is logged only after the result, including any conversion, has been
                    // produced, and before the Script is disposed.
                    Log.InfoFormat("{0} completed successfully", scriptName);
                    return result;
                }
            }
            catch (Exception exception)
            {
                Log.Error(string.Format("{0} failed", scriptName), exception);
                throw;
            }
        }
    }
}
