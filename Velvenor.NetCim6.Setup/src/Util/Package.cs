/*
 * Common model for one bundle package. Descriptive data is fixed at construction. Four settable
 * properties, State, Operation, Action and RollBackAction, start at Unknown or None and can change
 * afterwards. PackageConfigurationItem reads State and Operation to derive an install state, so
 * their values decide which actions a user can pick. Version and PerMachine are held as
 * current/target pairs, with only Target filled from the manifest.
 */
using System;

namespace Velvenor.NetCim6.Setup.Util
{
    public abstract class Package
    {
        public Package(string id, PackageType type, Version version, string displayName, string description, bool vital, bool compressed, bool permanent, int downloadSize,
            int packageSize, int installedSize, string logFilePath, string rollbackLogFilePath, bool cache, bool displayInternalUI, bool perMachine, string installCondition, bool installable)
        {
            this.ID = id;
            this.Type = type;
            // Only Target is set from the manifest value; nothing else in the pair is filled here.
            this.Version = new CurrentTargetValuePair<Version> { Target = version };
            this.DisplayName = displayName;
            this.Description = description;
            this.Vital = vital;
            this.Compressed = compressed;
            this.Permanent = permanent;
            this.DownloadSize = downloadSize;
            this.PackageSize = packageSize;
            this.InstalledSize = installedSize;
            this.LogFilePath = logFilePath;
            this.RollbackLogFilePath = rollbackLogFilePath;
            this.Cache = cache;
            this.DisplayInternalUI = displayInternalUI;
            // CreatePackage passes the bundle's flag here rather than a package attribute, so
            // every package of a bundle gets the same target value.
            this.PerMachine = new CurrentTargetValuePair<bool?> { Target = perMachine };
            this.InstallCondition = installCondition;
            this.Installable = installable;
            // A package starts as Unknown, which PackageConfigurationItem.State maps to its own
            // Unknown state until State is changed.
            this.State = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Unknown;
            this.Operation = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RelatedOperation.None;
            this.Action = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ActionState.None;
            this.RollBackAction = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ActionState.None;
        }

        public string ID { get; private set; }
        public PackageType Type { get; private set; }
        public CurrentTargetValuePair<Version> Version { get; private set; }
        public string DisplayName { get; private set; }
        public string Description { get; private set; }
        public bool Vital { get; private set; }
        public bool Compressed { get; private set; }
        public bool Permanent { get; private set; }
        public int DownloadSize { get; private set; }
        public int PackageSize { get; private set; }
        public int InstalledSize { get; private set; }
        public string LogFilePath { get; private set; }
        public string RollbackLogFilePath { get; private set; }
        public bool DisplayInternalUI { get; private set; }
        public bool Cache { get; private set; }
        public CurrentTargetValuePair<bool?> PerMachine { get; private set; }
        public string InstallCondition { get; private set; }
        public bool Installable { get; private set; }

        public Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState State { get; set; }
        public Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RelatedOperation Operation { get; set; }
        public Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ActionState Action { get; set; }
        public Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ActionState RollBackAction { get; set; }
    }
}
