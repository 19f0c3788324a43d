namespace Velvenor.NetCim6.OsdHandler.Core
{
    using System;
    using System.IO;

    using Common.HostRuntimeManagement;

    /// <summary>
    /// Readies the sequence's operating system volume for Windows setup (drivers, unattend file,
    /// setup scripts that start the handler again, pagefile), makes it the default boot entry and
    /// asks for the reboot into Windows setup. Native boot is read from the stored job.
    /// </summary>
    [Serializable]
    public class SetupOsdSequenceTask : AbstractTask
    {
        public SetupOsdSequenceTask(DeploymentSequenceConfig deploymentSequenceConfig)
            : base(TaskType.SetupOsdSequence, ExecContext.WinPE)
        {
            this.DeploymentSequenceConfig = deploymentSequenceConfig ?? throw new ArgumentNullException("deploymentSequenceConfig");
        }

        public DeploymentSequenceConfig DeploymentSequenceConfig { get; }

        protected override TaskResult DoExec(IHandlerEnvironment environment)
        {
            var scriptEnvironment = environment.ScriptEnvironment;
            var sequence = this.DeploymentSequenceConfig;
            var virtualOSPackageReference = sequence.VirtualOS.PackageReference;
            var virtualOSFilePath = Path.Combine(environment.PackageDirectoryPath, virtualOSPackageReference.PackageID);
            var nativeBootEnabled = environment.StorageManager.GetCurrentDeploymentJob().NativeBootEnabled;

            var osVolumeRootPath = nativeBootEnabled ? environment.NetCimVolumeRootPath
                : scriptEnvironment.AttachVirtualOSDiskFile(virtualOSFilePath, virtualOSPackageReference.Version, sequence.ID, VirtualOSFileType.Customized, false);

            if (sequence.DriverCollection != null)
            {
                var driverCollectionPackagePath = Path.Combine(environment.PackageDirectoryPath, sequence.DriverCollection.PackageReference.PackageID);
                scriptEnvironment.ApplyDrivers(driverCollectionPackagePath, osVolumeRootPath, sequence.ID, environment.LogDirectoryPath, environment.TempDirectoryPath);
            }

            if (!string.IsNullOrEmpty(sequence.UnattendXml))
            {
                var unattendXmlFilePath = Path.Combine(environment.TempDirectoryPath, string.Format("unattend_s{0}.xml", sequence.ID));
                environment.FileSystemHelper.WriteTextFile(unattendXmlFilePath, sequence.UnattendXml);
                scriptEnvironment.CopyUnattendFile(unattendXmlFilePath, sequence.HostName, sequence.Variables, osVolumeRootPath);
            }

            scriptEnvironment.ConfigureOSSetupScripts(osVolumeRootPath);
            scriptEnvironment.ConfigurePagefile(osVolumeRootPath);

            if (nativeBootEnabled)
            {
                scriptEnvironment.CreateBootEntryWindows(environment.FirmwareType, osVolumeRootPath, sequence.Name, sequence.VirtualOS.OSVersion, true);
            }
            else
            {
                scriptEnvironment.DetachVirtualOSDiskFile(virtualOSFilePath, virtualOSPackageReference.Version, sequence.ID, VirtualOSFileType.Customized);
                scriptEnvironment.CreateBootEntryWindows(environment.FirmwareType, virtualOSFilePath, virtualOSPackageReference.Version, sequence.ID,
                    VirtualOSFileType.Customized, sequence.Name, sequence.VirtualOS.OSVersion, true);
            }

            // Windows setup runs from the next boot on and starts the handler when it is done.
            return new TaskResult(true);
        }
    }
}
