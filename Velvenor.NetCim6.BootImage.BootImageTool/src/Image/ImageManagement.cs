/*
 * Builds a customized WinPE boot image in two stages. CreateWorkingCopyAsync copies the ADK media
 * tree, the WinPE WIM, two firmware boot files and a PXE folder into an output folder, and returns
 * the WIM, mount and package paths. ServiceImageAsync takes those paths and mounts the WIM through
 * DISM. It then edits the offline default registry hive, replaces the lock-screen image, installs
 * and configures the OsdHandler files, adds runtime DLLs, a winpeshl.ini, tools, drivers and
 * optional components, and finally unmounts, committing on success and discarding on any failure.
 * Both methods run on the thread pool and report through the Progress event, and only DISM
 * progress callbacks observe the constructor's cancellation token.
 */
using ProcessPrivileges;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Dism;
using Microsoft.Win32;
using Velvenor.NetCim6.BootImage.BootImageTool.Model;
using Velvenor.NetCim6.BootImage.BootImageTool.Model.Enumeration;
using Velvenor.NetCim6.OsdHandler.Configuration;

namespace Velvenor.NetCim6.BootImage.BootImageTool.Image
{
    /// <summary>
    /// Provides managment functionallity for windows PE images.
    /// </summary>
    public class ImageManagement
    {
        #region Private fields

        /// <summary>
        /// One logger for the class, named after the declaring type so log4net configuration can
        /// filter this class's output separately.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Written as the only line under [LaunchApps] in winpeshl.ini, so the booted PE starts
        /// this program as its shell; %SystemRoot% stays unexpanded here so it resolves inside the
        /// running PE, and the folder matches where ServiceImageAsync copies the OsdHandler files
        /// under Windows in the mounted image.
        /// </summary>
        private const string StartupExecuteable = @"%SystemRoot%\netCIM\Bin\OsdHandler\OsdHandlerLauncher.exe";

        /// <summary>
        /// Subkey name under HKEY_LOCAL_MACHINE used when the image's DEFAULT hive has to be loaded
        /// by hand; defaultHiveKeyPath is set to this exact string in that case, and comparing
        /// against it later is the only way the code knows it must unload the hive again.
        /// </summary>
        private const string defaultHiveMountSubKeyName = "winpe-default";

        /// <summary>
        /// Packages that are added to the WIM file.
        /// </summary>
        private List<string> packages;

        /// <summary>
        /// Token to use for cancelling.
        /// </summary>
        private CancellationToken cancellationToken;

        #endregion Private fileds

        #region Public methods

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageManagement"/> class.
        /// </summary>
        /// <param name="cancellationToken">Token for cancelling operations.</param>
        public ImageManagement(CancellationToken cancellationToken)
        {
            // Kept only for DismProgressCallback; file copies, registry edits and driver
            // enumeration never check it, so cancellation takes effect only while a DISM operation
            // is reporting progress.
            this.cancellationToken = cancellationToken;

            // Optional component names; ServiceImageAsync turns each into <packagePath>\<name>.cab
            // and adds them in this order, so keep WinPE-WMI, WinPE-NetFX and WinPE-Scripting
            // ahead of WinPE-PowerShell, which depends on them.
            this.packages = new List<string>()
            {
                "WinPE-WMI",
                "WinPE-NetFX",
                "WinPE-Scripting",
                "WinPE-PowerShell",
                "WinPE-DismCmdlets",
                "WinPE-StorageWMI",
                "WinPE-HTA"
            };
        }

        /// <summary>
        /// Creates a working copy of a selected Windows ADK WinPE source.
        /// </summary>
        /// <param name="adkInstallationPath">Path where the Windows ADK is installed.</param>
        /// <param name="pxeFilesPath">Path where PXE files are located.</param>
        /// <param name="outputPath">Path where the working copy is to be placed.</param>
        /// <param name="architecture">Image architecture.</param>
        public async Task<BootImageWorkingCopyAttributes> CreateWorkingCopyAsync(string adkInstallationPath, string pxeFilesPath, string outputPath, BootImageArchitecture architecture)
        {
            // All copying runs synchronously inside one thread-pool task; any exception thrown
            // below surfaces when the caller awaits, and the cancellation token is not consulted
            // anywhere in this method.
            return await Task.Run(() =>
            {
                // Only 0 and 100 are reported for this stage; there are no intermediate steps, so
                // a progress bar jumps straight to complete.
                OnProgress(0, "Creating working copy");
                Log.Info("Creating working copy for selected WinPE image.");
                if (Log.IsDebugEnabled)
                {
                    Log.Debug("CreateWorkingCopyAsync parameters:");
                    Log.DebugFormat("adkInstallationPath: \"{0}\".", adkInstallationPath);
                    Log.DebugFormat("pxeFilesPath: \"{0}\".", pxeFilesPath);
                    Log.DebugFormat("outputPath: \"{0}\".", outputPath);
                    Log.DebugFormat("architecture: \"{0}\".", architecture);
                }

                // Path where the ADK WinPE binaries are.
                string sourceWinPeArchitecturePath = Path.Combine(adkInstallationPath, @"Windows Preinstallation Environment");
                Log.DebugFormat("WinPE ADK source path: \"{0}\".", sourceWinPeArchitecturePath);

                string sourceWinPeBootFilesPath = string.Empty;

                // Determine folder name of architecture specific content
                string archFolderName = string.Empty;
                // Maps the enum to the ADK folder name; any value other than x64 or x86 leaves
                // archFolderName empty and is rejected just below.
                switch (architecture)
                {
                    case BootImageArchitecture.x64:
                        archFolderName = @"amd64";
                        break;
                    case BootImageArchitecture.x86:
                        archFolderName = @"x86";
                        break;
                }
                Log.DebugFormat("ADK architecture folder name: \"{0}\".", archFolderName);

                // Rejecting here, before anything is created, means an unknown architecture leaves
                // no partial output folder behind.
                if (string.IsNullOrEmpty(archFolderName))
                {
                    string message = "Could not match selected architecture to ADK architecture folder.";
                    Log.Error(message);
                    throw new ArgumentException(message);
                }

                // Construct architecture path
                string sourceWinPeArchFolderPath = Path.Combine(sourceWinPeArchitecturePath, archFolderName);
                Log.DebugFormat("WinPE ADK architecture path: \"{0}\".", sourceWinPeArchFolderPath);

                // Example: adkInstallationPath "C:\ADK" with x64 gives "C:\ADK\Windows
                // Preinstallation Environment\amd64"; if that folder is missing (ADK or WinPE
                // add-on not installed for this architecture) the method stops before touching
                // outputPath.
                if (!Directory.Exists(sourceWinPeArchFolderPath))
                {
                    string message = string.Format("WinPE architecture directory \"{0}\" not found.", sourceWinPeArchFolderPath);
                    Log.Error(message);
                    throw new DirectoryNotFoundException(message);
                }

                /// Prepare working copy
                if (!Directory.Exists(outputPath))
                {
                    Log.DebugFormat("Output directory \"{0}\" does not exist.", outputPath);
                    // The output root is created only when absent; an existing folder is reused,
                    // so files from an earlier working copy may remain alongside the new ones.
                    FileHelper.CreateDirectory(outputPath);
                    Log.InfoFormat("Created output directory \"{0}\".", outputPath);
                }

                // Create output directories
                string outputFwFilesPath = Path.Combine(outputPath, @"fwfiles");
                // Working copy layout: fwfiles holds the firmware boot files, media the bootable
                // tree with the WIM at media\sources\boot.wim, mount an empty folder later used as
                // the DISM mount target, and pxefiles the copied PXE files.
                string outputMediaPath = Path.Combine(outputPath, @"media");
                string outputWimFilePath = Path.Combine(outputPath, @"media\sources\boot.wim");
                string outputMountPath = Path.Combine(outputPath, @"mount");

                string outputPxeFilesPath = Path.Combine(outputPath, "pxefiles");

                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat("outputFwFilesPath: \"{0}\".", outputFwFilesPath);
                    Log.DebugFormat("outputMediaPath: \"{0}\".", outputMediaPath);
                    Log.DebugFormat("outputWimFilePath: \"{0}\".", outputWimFilePath);
                    Log.DebugFormat("outputMountPath: \"{0}\".", outputMountPath);
                    Log.DebugFormat("outputPxeFilesPath: \"{0}\".", outputPxeFilesPath);
                }

                // media\sources is not created here; it is created just before the WIM copy, after
                // the media tree has been copied.
                FileHelper.CreateDirectory(outputFwFilesPath);
                FileHelper.CreateDirectory(outputMediaPath);
                FileHelper.CreateDirectory(outputMountPath);
                FileHelper.CreateDirectory(outputPxeFilesPath);

                string sourceMediaPath = Path.Combine(sourceWinPeArchFolderPath, @"Media");
                // The source is the en-us winpe.wim; it is written to the working copy under the
                // name boot.wim.
                string sourceWimFilePath = Path.Combine(sourceWinPeArchFolderPath, @"en-us\winpe.wim");
                // The firmware files come from Deployment Tools\<arch>\Oscdimg, which sits beside
                // the Windows Preinstallation Environment folder under the ADK root rather than
                // inside the architecture folder.
                string sourceFwFilesArchitecturePath = Path.Combine(adkInstallationPath, string.Format(@"Deployment Tools\{0}\Oscdimg", archFolderName));
                // This path stays inside the ADK installation; it is returned as PackagePath, so
                // ServiceImageAsync later reads the optional component cabs straight from the ADK,
                // not from the working copy.
                string sourcePackagePath = Path.Combine(sourceWinPeArchFolderPath, @"WinPE_OCs");

                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat("sourceMediaPath: \"{0}\".", sourceMediaPath);
                    Log.DebugFormat("sourceWimFilePath: \"{0}\".", sourceWimFilePath);
                    Log.DebugFormat("sourceFwFilesArchitecturePath: \"{0}\".", sourceFwFilesArchitecturePath);
                    Log.DebugFormat("sourcePackagePath: \"{0}\".", sourcePackagePath);
                }

                Log.Info("Copying WinPE media files to output directory.");
                /// Copy media files (\media\EFI\Microsoft\Boot\BCD, \media\EFI\Microsoft\Boot\ConfigSet, \media\bootmrg.efi
                ///                   \media\bootx64.efi, \media\EFI\boot\cdboot.efi, \media\EFI\boot\efisys.bin, \meida\memtest.efi))
                FileHelper.CopyDirectoryStructure(sourceMediaPath, outputMediaPath);
                // The media copy comes first, so the later CreateDirectory for media\sources may
                // find the folder already present from that tree.
                Log.Info("Copied WinPE media files to output directory.");

                Log.Info("Copying WinPE WIM file to output directory.");
                /// Copy winpe.wim file
                FileHelper.CreateDirectory(Path.GetDirectoryName(outputWimFilePath));
                FileHelper.CopyFile(sourceWimFilePath, outputWimFilePath);
                Log.Info("Copied WinPE WIM file to output directory.");

                Log.Info("Copying firmware files to output directory.");
                /// Copy firmwarefiles
                string sourceEfiSysFilePath = Path.Combine(sourceFwFilesArchitecturePath, @"efisys.bin");
                string sourceEtfsBootFilePath = Path.Combine(sourceFwFilesArchitecturePath, @"etfsboot.com");
                // Swaps the source folder prefix for the output folder, for example
                // "C:\ADK\Deployment Tools\amd64\Oscdimg\efisys.bin" becomes
                // "<outputPath>\fwfiles\efisys.bin"; this works because both paths were built from
                // the same sourceFwFilesArchitecturePath string.
                string outputEfiSysFilePath = sourceEfiSysFilePath.Replace(sourceFwFilesArchitecturePath, outputFwFilesPath);
                string outputEtfsBootFilePath = sourceEtfsBootFilePath.Replace(sourceFwFilesArchitecturePath, outputFwFilesPath);

                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat("sourceEfiSysFilePath: \"{0}\".", sourceEfiSysFilePath);
                    Log.DebugFormat("sourceEtfsBootFilePath: \"{0}\".", sourceEtfsBootFilePath);
                    Log.DebugFormat("outputEfiSysFilePath: \"{0}\".", outputEfiSysFilePath);
                    Log.DebugFormat("outputEtfsBootFilePath: \"{0}\".", outputEtfsBootFilePath);
                }

                // Only these two files are copied from the Oscdimg folder; the rest of that folder
                // is not part of the working copy.
                FileHelper.CopyFile(sourceEfiSysFilePath, outputEfiSysFilePath);
                FileHelper.CopyFile(sourceEtfsBootFilePath, outputEtfsBootFilePath);
                Log.Info("Copied firmware files to output directory.");

                Log.Info("Copying PXE files to output directory.");
                /// Copy PXE files
                FileHelper.CopyDirectoryStructure(pxeFilesPath, outputPxeFilesPath);
                Log.Info("Copied PXE files to output directory.");

                Log.Info("Successfully created working copy for selected WinPE image.");
                // Reached only when every copy succeeded; a failure anywhere above throws out of
                // the task without reporting 100.
                OnProgress(100, "Creating working copy");

                /// Return key file attributes
                return new BootImageWorkingCopyAttributes()
                {
                    WimFilePath = outputWimFilePath,
                    MountPath = outputMountPath,
                    PackagePath = sourcePackagePath
                };
            });
        }

        /// <summary>
        /// Asynchronously services an image.
        /// </summary>
        /// <param name="imagePath">Path to the wim file.</param>
        /// <param name="mountPath">Path to mount folder.</param>
        /// <param name="imageIndex">Index of the image file.</param>
        /// <param name="keyboardLayoutID">Keyboard layout ID to set as default.</param>
        /// <param name="packagePath">Path where all additional Winpe packages are stored.</param>
        /// <param name="driversPath">Path where drivers are stored.</param>
        /// <param name="osdHandlerPath">Path where the OsdHandler application is stored.</param>
        /// <param name="additionalToolsPath">Path where additional tools are stored.</param>
        /// <param name="backgroundImageFilePath">Path to background image that should be used.</param>
        /// <param name="userName">User name for netCIM server login.</param>
        /// <param name="password">Password for netCIM server login.</param>
        /// <param name="managementServer">Name or IP address of the management server.</param>
        /// <param name="architecture">Architecture of the image.</param>
        public async Task ServiceImageAsync(string imagePath, string mountPath, int imageIndex, int keyboardLayoutID, string packagePath, string driversPath, string osdHandlerPath, string additionalToolsPath, string backgroundImageFilePath, string userName, System.Security.SecureString password, string managementServer, BootImageArchitecture architecture)
        {
            // Every servicing step runs synchronously in this one task, so Progress handlers are
            // invoked on a thread-pool thread rather than on the caller's context.
            await Task.Run(() =>
            {
                OnProgress(0, "Starting image servicing");
                Log.Info("Servicing WinPE image.");
                if (Log.IsDebugEnabled)
                {
                    Log.Debug("ServiceImageAsync parameters:");
                    Log.DebugFormat("imagePath: \"{0}\".", imagePath);
                    Log.DebugFormat("mountPath: \"{0}\".", mountPath);
                    Log.DebugFormat("imageIndex: \"{0}\".", imageIndex);
                    Log.DebugFormat("keyboardLayoutID: \"{0} ({0:X8}\".", keyboardLayoutID);
                    Log.DebugFormat("packagePath: \"{0}\".", packagePath);
                    Log.DebugFormat("driversPath: \"{0}\".", driversPath);
                    Log.DebugFormat("osdHandlerPath: \"{0}\".", osdHandlerPath);
                    Log.DebugFormat("additionalToolsPath: \"{0}\".", additionalToolsPath);
                    Log.DebugFormat("backgroundImageFilePath: \"{0}\".", backgroundImageFilePath);
                }

                // Create dism log
                string dismLogPath = Path.Combine(Environment.ExpandEnvironmentVariables("%TEMP%"), "NetCimBootImageTool_dism.log");
                // DISM is initialized outside the main try block, so when initialization fails
                // nothing is mounted, no cleanup runs and Shutdown is not called; the log goes to
                // a fixed file name in %TEMP%.
                try
                {
                    DismApi.Initialize(DismLogLevel.LogErrorsWarningsInfo, dismLogPath);
                    Log.DebugFormat("Initialized DISM. Log file path: \"{0}\".", dismLogPath);
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to initialize DISM.", ex);
                    throw ex;
                }

                // Everything after initialization sits in this try: a failure in any later step,
                // including registry, ACL and file work, lands in the catch that unmounts while
                // discarding changes, shuts DISM down and rethrows.
                try
                {
                    // Get number of images
                    DismImageInfoCollection imageInfos = null;
                    try
                    {
                        // Reads the image list from the WIM file itself without mounting it.
                        imageInfos = DismApi.GetImageInfo(imagePath);
                        Log.DebugFormat("Read out image infos from image file \"{0}\".", imagePath);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(string.Format("Failed to read out image infos from image file \"{0}\".", imagePath), ex);
                        throw ex;
                    }

                    // An empty collection is rejected before mounting, so the cleanup catch then
                    // runs an unmount against a folder where nothing was mounted; that unmount's
                    // failure is only logged.
                    if (imageInfos.Count == 0)
                    {
                        string message = string.Format("Image file \"{0}\" contains no images.", imagePath);
                        Log.Error(message);
                        throw new ArgumentException(message, "imagePath");
                    }

                    Log.DebugFormat("Image file contains \"{0}\" image(s).", imageInfos.Count);

                    // Check if natural image (index 1) is a WinPE image
                    if (imageInfos.First().EditionId != "WindowsPE")
                    {
                        // Only the EditionId of the first entry in the collection is compared with
                        // "WindowsPE" before mounting.
                        string message = string.Format("Image file \"{0}\" contains no vaild WinPE image at index 0.", imagePath);
                        Log.Error(message);
                        throw new ArgumentException(message, "imagePath");
                    }

                    Log.Info("Mounting image.");
                    try
                    {
                        // Mounts read-write (readOnly false) so changes can be committed later;
                        // the last argument is the UserData string that DismProgressCallback shows
                        // as the progress message.
                        DismApi.MountImage(imagePath, mountPath, imageIndex, false, DismMountImageOptions.None, DismProgressCallback, "Mounting image");
                        Log.InfoFormat("Mounted image file \"{0}\" at index \"{1}\" to mount path \"{2}\".", imagePath, imageIndex, mountPath);
                    }
                    catch (Exception ex)
                    {
                        // A failed mount is rethrown into the outer catch, which still tries to
                        // unmount the path and shuts DISM down.
                        Log.ErrorFormat("Failed to mount image file \"{0}\" at index \"{1}\" to mount path \"{2}\".", imagePath, imageIndex, mountPath);
                        throw ex;
                    }

                    // Open session to the mounted image
                    using (DismSession session = DismApi.OpenOfflineSession(mountPath))
                    {
                        // Set default keyboard layout
                        // Enable required privileges to load and adjust the Default registry hive
                        using (PrivilegeEnabler privilegeEnabler = new PrivilegeEnabler(Process.GetCurrentProcess(), new Privilege[]
                            {
                                Privilege.Backup,                  // Required for loading the registry hive
                                Privilege.Restore,
                            }))
                        {
                            // Backup and Restore are enabled on the process token only for this
                            // block, because loading and unloading a registry hive file needs
                            // them; they are switched off again when the PrivilegeEnabler is
                            // disposed.
                            Log.Info("Setting keyboard layout.");

                            // The offline DEFAULT hive inside the mounted image, for example
                            // "C:\out\mount\Windows\System32\config\DEFAULT".
                            string defaultHiveFilePath = Path.Combine(mountPath, @"Windows\System32\config\DEFAULT");
                            Log.DebugFormat("defaultHiveFilePath: \"{0}\".", defaultHiveFilePath);
                            // Looks for a subkey of HKLM whose name ends with the hive file path
                            // written with forward slashes, compared case-insensitively; for the
                            // example above it matches names ending in
                            // "C:/out/mount/Windows/System32/config/DEFAULT", and the first match
                            // is used as the hive root.
                            string defaultHiveKeyPath = Registry.LocalMachine.GetSubKeyNames().ToList().Where(x => x.EndsWith(defaultHiveFilePath.Replace("\\", "/"), StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                            // If default registry was not automatically loaded, manually load it
                            if (string.IsNullOrEmpty(defaultHiveKeyPath))
                            {
                                Log.Debug("Default registry was not loaded automatically. Loading default registry hive");
                                // A nonzero return is treated as a Win32 error code and thrown as
                                // Win32Exception, which ends in the outer cleanup with the image
                                // unmounted and discarded.
                                var error = NativeMethods.RegLoadKey(NativeMethods.HKEY_LOCAL_MACHINE, defaultHiveMountSubKeyName, defaultHiveFilePath);
                                if (error != 0)
                                {
                                    Log.Error("Failed to load default registry hive");
                                    throw new System.ComponentModel.Win32Exception(error);
                                }
                                // From here on the equality with defaultHiveMountSubKeyName marks
                                // the hive as loaded by this method, which is what triggers the
                                // unload in both the error path and the success path.
                                defaultHiveKeyPath = defaultHiveMountSubKeyName;
                            }
                            Log.DebugFormat("defaultHiveKeyPath: \"{0}\".", defaultHiveKeyPath);

                            // Path.Combine joins registry path segments with a backslash, for
                            // example "winpe-default\Keyboard Layout\Preload".
                            string keyboardLayoutPreloadPath = Path.Combine(defaultHiveKeyPath, @"Keyboard Layout\Preload");
                            Log.DebugFormat("keyboardLayoutPreloadPath: \"{0}\".", keyboardLayoutPreloadPath);
                            RegistryKey key = null;
                            try
                            {
                                // Opened writable; if the key does not exist OpenSubKey returns
                                // null, the next line then throws, and the catch below unloads the
                                // hive before rethrowing.
                                key = Registry.LocalMachine.OpenSubKey(keyboardLayoutPreloadPath, true);
                                Log.DebugFormat("Opened registry key \"{0}\".", keyboardLayoutPreloadPath);

                                // Clear existing values
                                key.GetValueNames().ToList().ForEach(x => { key.DeleteValue(x, false); Log.DebugFormat("Deleted registry value \"{0}\" at path \"{1}\".", x, keyboardLayoutPreloadPath); });

                                // Formats the ID as eight uppercase hex digits, for example 1033
                                // (0x409) becomes "00000409" and 0x00010407 becomes "00010407".
                                string keyboardLayoutIDHex = keyboardLayoutID.ToString("X8");
                                Log.DebugFormat("keyboardLayoutIDHex: \"{0}\".", keyboardLayoutIDHex);

                                // Value "1" is the first preload slot and is stored as REG_SZ
                                // holding the hex string.
                                key.SetValue("1", keyboardLayoutIDHex, RegistryValueKind.String);
                                Log.InfoFormat("Keyboard layout was set to keyboard layout ID \"{0} ({1})\".", keyboardLayoutID, keyboardLayoutIDHex);
                            }
                            catch (Exception ex)
                            {
                                Log.Error("Failed to set keyboard layout in registry.", ex);
                                // The key is closed before the hive is unloaded, since an open
                                // handle into the hive makes the unload fail; setting key to null
                                // stops the finally block from closing it a second time.
                                if (key != null)
                                {
                                    key.Close();
                                    key = null;
                                    Log.DebugFormat("Closed registry key \"{0}\".", keyboardLayoutPreloadPath);
                                }

                                // If default registry was manually loaded, unload it before leaving
                                if (defaultHiveKeyPath.Equals(defaultHiveMountSubKeyName))
                                {
                                    var error = NativeMethods.RegUnLoadKey(NativeMethods.HKEY_LOCAL_MACHINE, defaultHiveMountSubKeyName);
                                    if (error != 0)
                                    {
                                        Log.Error("Failed to unload default registry hive");
                                    }
                                }
                                throw ex;
                            }
                            finally
                            {
                                // Runs on both paths; on the success path this is what closes the
                                // key before the hive unload that follows the try block.
                                if (key != null)
                                {
                                    key.Close();
                                    Log.DebugFormat("Closed registry key \"{0}\".", keyboardLayoutPreloadPath);
                                }
                            }

                            // If default registry was manually loaded, unload it
                            if (defaultHiveKeyPath.Equals(defaultHiveMountSubKeyName))
                            {
                                // On the success path an unload failure is thrown, which sends the
                                // whole run into the outer cleanup and discards every change made
                                // to the image so far.
                                Log.Debug("Default registry was not loaded automatically. Unloading default registry hive");
                                var error = NativeMethods.RegUnLoadKey(NativeMethods.HKEY_LOCAL_MACHINE, defaultHiveMountSubKeyName);
                                if (error != 0)
                                {
                                    Log.Error("Failed to unload default registry hive");
                                    throw new System.ComponentModel.Win32Exception(error);
                                }
                            }
                        }

                        // Set default background image
                        string lockScreenBackgroundImageFilePath = Path.Combine(mountPath, @"Windows\System32\winpe.jpg");
                        // Mono has no Windows file ACLs; the owner and rights are left as they are there.
                        if (Type.GetType("Mono.Runtime") == null)
                        try
                        {
                            // The if statement above governs only this try/catch; ownership of
                            // winpe.jpg is first moved to the built-in Administrators group and
                            // then Administrators are granted full control, so the copy after the
                            // catch can overwrite the file in the mounted image.
                            SecurityIdentifier administratorSid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                            FileInfo lockScreenBackgroundImageFileInfo = new FileInfo(lockScreenBackgroundImageFilePath);
                            System.Security.AccessControl.FileSecurity lockScreenBackgroundImageFileSecurity = lockScreenBackgroundImageFileInfo.GetAccessControl();
                            // Change owner to allow modification of file by user
                            lockScreenBackgroundImageFileSecurity.SetOwner(administratorSid);
                            // Temporarily enable privileges
                            using (PrivilegeEnabler privilegeEnabler = new PrivilegeEnabler(Process.GetCurrentProcess(), new Privilege[]
                                {
                                    Privilege.TakeOwnership,           // Required to set the owner of the file
                                }))
                            {
                                // Writing a security descriptor whose owner changed is what needs
                                // the take-ownership privilege, so only this call sits inside the
                                // enabler.
                                lockScreenBackgroundImageFileInfo.SetAccessControl(lockScreenBackgroundImageFileSecurity);
                            }

                            // Allow the administrator to save the file
                            System.Security.AccessControl.FileSystemAccessRule rule = new System.Security.AccessControl.FileSystemAccessRule(administratorSid, System.Security.AccessControl.FileSystemRights.FullControl, System.Security.AccessControl.AccessControlType.Allow);
                            // The descriptor is read again after the owner change so the new rule
                            // is added to the file's current ACL rather than to the object used
                            // for the owner update.
                            lockScreenBackgroundImageFileSecurity = lockScreenBackgroundImageFileInfo.GetAccessControl();
                            lockScreenBackgroundImageFileSecurity.AddAccessRule(rule);
                            lockScreenBackgroundImageFileInfo.SetAccessControl(lockScreenBackgroundImageFileSecurity);
                        }
                        catch (Exception ex)
                        {
                            // Any ACL failure propagates into the outer cleanup, so the background
                            // image is not copied and the image is discarded.
                            throw ex;
                        }
                        // Runs whether or not the ownership block ran, because the condition
                        // covers only the try statement; the supplied image replaces the file at
                        // Windows\System32\winpe.jpg.
                        FileHelper.CopyFile(backgroundImageFilePath, lockScreenBackgroundImageFilePath);

                        // Create netCIM log folder
                        var netCimPath = Path.Combine(mountPath, @"Windows\netCIM");
                        // Layout inside the mounted image: a Bin folder holding OsdHandler and an
                        // optional Tools folder, plus a Log folder; all are built from the one
                        // root under Windows.
                        var netCimBinPath = Path.Combine(netCimPath, "Bin");
                        var netCimLogPath = Path.Combine(netCimPath, "Log");
                        var netCimOsdHandlerPath = Path.Combine(netCimBinPath, "OsdHandler");
                        var netCimToolsPath = Path.Combine(netCimBinPath, "Tools");
                        var osdHandlerLogFilePath = Path.Combine(netCimLogPath, "OsdHandler.sdf");

                        FileHelper.CreateDirectory(netCimLogPath);
                        Log.InfoFormat("Created netCIM log directory \"{0}\".", netCimLogPath);
                        FileHelper.CreateDirectory(netCimOsdHandlerPath);
                        Log.InfoFormat("Copying OSDHandler files from folder \"{0}\".", osdHandlerPath);
                        // Copy OsdHandler files
                        FileHelper.CopyDirectoryStructure(osdHandlerPath, netCimOsdHandlerPath);
                        Log.InfoFormat("Copied OSDHandler files from folder \"{0}\".", osdHandlerPath);

                        // Configure osdHandler.exe
                        var osdHandlerFilePath = Path.Combine(netCimOsdHandlerPath, "OsdHandler.exe");
                        // Has to follow the copy because it edits the copied "<exe>.config";
                        // password is disposed a few lines below, so this is its last use and the
                        // caller's SecureString is no longer usable once that line runs.
                        ConfigureOsdHandler(osdHandlerFilePath, managementServer, userName, password);

                        // Copy the shipped OsdHandler.sdf to the log folder unless one is already there
                        var sqlServerCeDatabaseFilePath = Path.Combine(netCimOsdHandlerPath, "OsdHandler.sdf");
                        // The copy to the Log folder must come before the delete below, which
                        // removes the file from the OsdHandler folder; an .sdf already in the Log
                        // folder is kept untouched.
                        if (!File.Exists(osdHandlerLogFilePath))
                        {
                            FileHelper.CopyFile(sqlServerCeDatabaseFilePath, osdHandlerLogFilePath);
                        }

                        // Always delete .sdf file out of winpe, as the mounted path should not execute one copied out of winpe on following boots
                        FileHelper.DeleteFile(sqlServerCeDatabaseFilePath);

                        // Clean up string
                        password.Dispose();

                        // Copy Visual C++ runtime library
                        // Based on architecture select from different sources and copy it to the same target directory
                        string visualCRuntimeFilesTargetFolder = Path.Combine(mountPath, @"Windows\System32");

                        // If image architecture is 32 bit, take files from 32 bit folder
                        if (architecture == BootImageArchitecture.x86)
                        {
                            // For an x86 image the DLLs come from the SystemX86 special folder,
                            // which on a 64-bit host is the 32-bit system folder and on a 32-bit
                            // host is the same as System.
                            Log.InfoFormat("Copying Visual C++ redistributable files from \"{0}\".", System.Environment.GetFolderPath(System.Environment.SpecialFolder.SystemX86));

                            FileHelper.CopyFile(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.SystemX86), @"msvcp120.dll"), Path.Combine(visualCRuntimeFilesTargetFolder, @"msvcp120.dll"));
                            FileHelper.CopyFile(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.SystemX86), @"msvcr120.dll"), Path.Combine(visualCRuntimeFilesTargetFolder, @"msvcr120.dll"));
                        }
                        else
                        {
                            // Any architecture other than x86 takes the DLLs from the System
                            // special folder; both branches write to the same Windows\System32
                            // folder in the image.
                            Log.InfoFormat("Copying Visual C++ redistributable files from \"{0}\".", System.Environment.GetFolderPath(System.Environment.SpecialFolder.System));

                            // If image architecture is 64 bit, take files from 64 bit folder
                            FileHelper.CopyFile(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.System), @"msvcp120.dll"), Path.Combine(visualCRuntimeFilesTargetFolder, @"msvcp120.dll"));
                            FileHelper.CopyFile(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.System), @"msvcr120.dll"), Path.Combine(visualCRuntimeFilesTargetFolder, @"msvcr120.dll"));
                        }

                        // Add winpeshl.ini
                        using (StreamWriter winpeshlIniFileStreamWriter = File.CreateText(Path.Combine(mountPath, @"Windows\System32\Winpeshl.ini")))
                        {
                            // File.CreateText replaces any existing Winpeshl.ini, so the image
                            // ends up with exactly this section and the single launcher entry.
                            winpeshlIniFileStreamWriter.WriteLine(@"[LaunchApps]");
                            winpeshlIniFileStreamWriter.WriteLine(StartupExecuteable);
                        }

                        // Copy additional tools
                        if (!string.IsNullOrEmpty(additionalToolsPath))
                        {
                            // The Tools folder is created only when a tools path was given, so
                            // images built without tools have no empty folder there.
                            FileHelper.CreateDirectory(netCimToolsPath);
                            Log.InfoFormat("Copying additional tools files from folder \"{0}\".", additionalToolsPath);
                            // Copy additional tools files
                            FileHelper.CopyDirectoryStructure(additionalToolsPath, netCimToolsPath);
                            Log.InfoFormat("Copied additional tools files from folder \"{0}\".", additionalToolsPath);
                        }
                        else
                        {
                            Log.InfoFormat("Additional tools path not configured. No files will be copied to the image.");
                        }

                        // Add drivers package
                        if (!string.IsNullOrEmpty(driversPath))
                        {
                            OnProgress(0, "Adding drivers to image");
                            Log.Info("Adding drivers.");
                            // Collects every .inf file in the whole folder tree; a folder with no
                            // .inf files skips the loop and still logs success.
                            string[] driverFilePaths = Directory.GetFiles(driversPath, "*.inf", SearchOption.AllDirectories);
                            int driverCount = driverFilePaths.Count();
                            Log.DebugFormat("Found \"{0}\" INF files in directory \"{1}\".", driverCount, driversPath);
                            int i = 0;
                            foreach (var driverFilePath in driverFilePaths)
                            {
                                // Integer percentage before the driver is added, for example with
                                // 4 drivers it reports 0, 25, 50 and 75; when driverCount is 0 the
                                // loop body never runs, so there is no division by zero.
                                int progress = (100 * i) / driverCount;
                                OnProgress(progress, string.Format("Adding driver \"{0}\"", Path.GetFileNameWithoutExtension(driverFilePath)));
                                Log.InfoFormat("Adding driver \"{0}\".", driverFilePath);
                                try
                                {
                                    // The third argument lets unsigned drivers be added; the first
                                    // failure aborts the whole servicing run through the outer
                                    // cleanup.
                                    DismApi.AddDriver(session, driverFilePath, true);
                                }
                                catch (Exception ex)
                                {
                                    Log.ErrorFormat("Failed to add driver \"{0}\".", driverFilePath);
                                    throw ex;
                                }

                                i++;
                                Log.InfoFormat("Added driver \"{0}\".", driverFilePath);
                            }

                            Log.Info("Added drivers.");
                        }
                        else
                        {
                            Log.Info("No drivers path specified. No drivers will be added to the image.");
                        }

                        // Add dism packages
                        OnProgress(0, "Adding packages to image");
                        Log.Info("Adding packages.");
                        // For each package the main cab is required, and any failure aborts
                        // servicing; the en-us language cab is added only when present.
                        foreach (var package in this.packages)
                        {
                            Log.InfoFormat("Adding package \"{0}\".", package);
                            try
                            {
                                var packageCabFilePath = Path.Combine(packagePath, package + ".cab");
                                Log.DebugFormat("Package path for package \"{0}\" is \"{1}\".", package, packageCabFilePath);
                                Log.DebugFormat("Adding cab file \"{0}\" to image.", packageCabFilePath);
                                // The two false arguments keep DISM's applicability check and do
                                // not prevent pending online actions; progress goes through
                                // DismProgressCallback, so cancellation can stop this step.
                                DismApi.AddPackage(session, packageCabFilePath, false, false, DismProgressCallback, "Adding package " + package);

                                // Example: package WinPE-WMI with packagePath
                                // "C:\ADK\...\WinPE_OCs" looks for
                                // "C:\ADK\...\WinPE_OCs\en-us\WinPE-WMI_en-us.cab".
                                var languagePackageCabFilePath = Path.Combine(packagePath, @"en-us\" + package + "_en-us.cab");
                                Log.DebugFormat("Package path for en-us language file for package \"{0}\" is \"{1}\".", package, languagePackageCabFilePath);
                                if (File.Exists(languagePackageCabFilePath))
                                {
                                    Log.DebugFormat("Language package en-us exists for package \"{0}\" at path \"{1}\".", package, languagePackageCabFilePath);
                                    Log.DebugFormat("Adding cab file \"{0}\" to image.", languagePackageCabFilePath);
                                    DismApi.AddPackage(session, languagePackageCabFilePath, false, false, DismProgressCallback, "Adding language package " + package + "_en-us");
                                }
                                else
                                {
                                    Log.DebugFormat("Language package en-us does not exist for package \"{0}\" at path \"{1}\".", package, languagePackageCabFilePath);
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.ErrorFormat("Failed to add package \"{0}\".", package);
                                throw ex;
                            }

                            Log.InfoFormat("Added package \"{0}\".", package);
                        }

                        Log.Info("Added packages.");
                    }

                    // The DISM session has already been closed by the end of the using block
                    // above; keep all session work inside that block so the image can be
                    // unmounted.
                    Log.Info("Unmounting image and saving changes.");
                    // Unmount and save changes
                    try
                    {
                        // The second argument commits the changes into the WIM; because this call
                        // uses DismProgressCallback, a cancellation here also ends in the discard
                        // path.
                        DismApi.UnmountImage(mountPath, true, DismProgressCallback, "Unmounting image, saving changes");
                        Log.InfoFormat("Unounted image file \"{0}\" at index \"{1}\" from mount path \"{2}\" and saved changes.", imagePath, imageIndex, mountPath);
                    }
                    catch (Exception ex)
                    {
                        Log.ErrorFormat("Failed to unmount image file \"{0}\" at index \"{1}\" from mount path \"{2}\" and saved changes.", imagePath, imageIndex, mountPath);
                        throw ex;
                    }

                    // Shutdown is reached here only after a successful commit; every failure
                    // before it is handled by the catch below instead.
                    DismApi.Shutdown();
                    Log.Info("Shut down DISM.");
                }
                catch (Exception)
                {
                    /// Cleanup in event of error! There may still be mounted folders
                    Log.Info("Cleaning up do to a error during image servicing. Unmounting image discarding changes.");
                    // Unmount and discard changes
                    try
                    {
                        // A second attempt at unmounting that discards changes; it uses the
                        // callback that ignores cancellation, so a cancelled run can still release
                        // the mount folder.
                        DismApi.UnmountImage(mountPath, false, DismProgressAfterCancelCallback, "Unmounting image, discarding changes");
                        Log.Info("Unmounted image discarding changes.");
                    }
                    catch (Exception ex2)
                    {
                        Log.Error("Failed to unmount image discarding changes.", ex2);
                    }

                    // Resets any progress display to 0 before the exception leaves the task.
                    this.OnProgress(0, "Finishing image servicing");
                    DismApi.Shutdown();
                    Log.Info("Shut down DISM.");

                    // A bare rethrow keeps the original exception and stack trace for the awaiting
                    // caller, even after the cleanup steps above have run.
                    throw;
                }
            });
        }

        /// <summary>
        /// Progress callback for mount, package and commit operations: when cancellation has been
        /// requested it sets Cancel so DISM stops the running operation, then reports a percentage
        /// computed from Current and Total along with the UserData message.
        /// </summary>
        private void DismProgressCallback(DismProgress progress)
        {
            if (this.cancellationToken.IsCancellationRequested)
            {
                progress.Cancel = true;
            }

            // Example: Current 1 of Total 4 gives 0, Current 4 of 4 gives 75; the value is one
            // step behind DISM's own count.
            int percentComplete = (100 * (progress.Current - 1)) / progress.Total;
            OnProgress(percentComplete, progress.UserData as string);
        }

        /// <summary>
        /// Same reporting as DismProgressCallback but without checking the token; it is used only
        /// for the discard unmount during cleanup, so a pending cancellation cannot stop that
        /// cleanup.
        /// </summary>
        private void DismProgressAfterCancelCallback(DismProgress progress)
        {
            int percentComplete = (100 * (progress.Current - 1)) / progress.Total;
            OnProgress(percentComplete, progress.UserData as string);
        }
        #endregion Public methods

        #region Progress

        /// <summary>
        /// Progress reporting with percent complete and a progress message.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="percentComplete">Percent complete value.</param>
        /// <param name="message">Message to report.</param>
        public delegate void ProgressEventHandler(object sender, int percentComplete, string message);

        /// <summary>
        /// Gets called during progress.
        /// </summary>
        public event ProgressEventHandler Progress;

        /// <summary>
        /// Called on progress change.
        /// </summary>
        /// <param name="percentComplete">Percent complete.</param>
        /// <param name="message">Progress message.</param>
        private void OnProgress(int percentComplete, string message)
        {
            // Copied to a local first so a handler unsubscribing on another thread between the
            // null check and the call cannot cause a null invocation; handlers run on whatever
            // thread reports progress, usually a thread-pool or DISM callback thread.
            var handler = this.Progress;
            if (handler != null)
            {
                handler(this, percentComplete, message);
            }
        }

        #endregion Progress

        /// <summary>
        /// Configures the OsdHandler with required settings.
        /// </summary>
        /// <param name="exeFilePath">File path of the OsdHandler executable.</param>
        /// <param name="managementServer">Hostname of the management server.</param>
        /// <param name="userName">Username for accessing the management server.</param>
        /// <param name="password">Password for accessing the management server.</param>
        private void ConfigureOsdHandler(string exeFilePath, string managementServer, string userName, System.Security.SecureString password)
        {
            // Open config
            var config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap() { ExeConfigFilename = string.Format("{0}.config", exeFilePath) }, ConfigurationUserLevel.None);

            // Set netCIM server settings
            OsdHandlerSection section = (OsdHandlerSection)config.GetSection("osdHandler");
            // The configuration is opened from "<exeFilePath>.config", for example
            // "...\OsdHandler\OsdHandler.exe.config" in the mounted image, and must contain an
            // "osdHandler" section; Scripts.Path is set to the relative value "Scripts".
            section.Scripts.Path = "Scripts";
            // The server name is stored as given; no check is made here that it resolves or is
            // reachable.
            section.NetCimServer.Address.HostName = managementServer;
            section.NetCimServer.Credential.UserName = userName;
            // The password is handed over as a SecureString; Save with Modified then writes only
            // the settings changed here back to the same .config file.
            section.NetCimServer.Credential.SetPassword(password, true);

            // Save the configuration file.
            config.Save(ConfigurationSaveMode.Modified);
        }
    }
}
