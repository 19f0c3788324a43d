/*
 * Wraps one package ID for user configuration. A Package may be attached later, and from its
 * engine state the item derives an install state and the actions a user may choose. SetAction
 * accepts only an action from AvailableActions, and that list changes with the attached Package
 * and its State. So both should be settled before an action is picked.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvenor.NetCim6.Setup.Util
{
    public class PackageConfigurationItem
    {
        public PackageConfigurationItem(string id)
        {
            this.ID = id;
            this.Action = PackageConfigurationItemAction.Unknown;
        }

        /// <summary>
        /// Installable only means a Package has been attached, regardless of that package's own
        /// Installable flag.
        /// </summary>
        public bool Installable
        {
            get { return this.Package != null; }
        }

        public string ID { get; private set; }
        public Package Package { get; private set; }
        /// <summary>
        /// Rebuilt on each read from the current state. An item with no package offers only Absent;
        /// Installed offers Present, Repair and Absent; NotInstalled, Older and Newer offer Present
        /// and Absent. An attached package in Unknown state offers none.
        /// </summary>
        public IEnumerable<PackageConfigurationItemAction> AvailableActions
        {
            get
            {
                List<PackageConfigurationItemAction> actions = new List<PackageConfigurationItemAction>();

                if (!this.Installable)
                {
                    actions.Add(PackageConfigurationItemAction.Absent);
                }
                else
                {
                    switch (this.State)
                    {
                        case PackageConfigurationItemState.NotInstalled:
                            actions.Add(PackageConfigurationItemAction.Present);
                            actions.Add(PackageConfigurationItemAction.Absent);
                            break;

                        case PackageConfigurationItemState.Installed:
                            actions.Add(PackageConfigurationItemAction.Present);
                            actions.Add(PackageConfigurationItemAction.Repair);
                            actions.Add(PackageConfigurationItemAction.Absent);
                            break;
                        case PackageConfigurationItemState.Older:
                            actions.Add(PackageConfigurationItemAction.Present);
                            actions.Add(PackageConfigurationItemAction.Absent);
                            break;
                        case PackageConfigurationItemState.Newer:
                            actions.Add(PackageConfigurationItemAction.Present);
                            actions.Add(PackageConfigurationItemAction.Absent);
                            break;
                    }
                }

                return actions;
            }
        }

        /// <summary>
        /// A package can be attached once, and a second attach throws. Attaching null leaves the
        /// slot empty for a later call.
        /// </summary>
        public void SetPackage(Package package)
        {
            if (this.Package == null)
                this.Package = package;
            else
                throw new Exception("Cannot overwrite existing package.");
        }

        /// <summary>
        /// Rejects with ArgumentException any action not in AvailableActions at this moment,
        /// leaving Action unchanged.
        /// </summary>
        public void SetAction(PackageConfigurationItemAction action)
        {
            if (!this.AvailableActions.Contains(action))
                throw new ArgumentException("action");

            this.Action = action;
        }

        /// <summary>
        /// Starts as Unknown from the constructor and changes only through SetAction.
        /// </summary>
        public PackageConfigurationItemAction Action { get; private set; }
        /// <summary>
        /// Maps the engine state: Present gives Installed, and Obsolete or Superseded gives Older.
        /// Absent gives Newer when the related operation is MinorUpdate or MajorUpgrade, and
        /// NotInstalled otherwise. Any other engine state, or no package, gives Unknown.
        /// </summary>
        public PackageConfigurationItemState State
        {
            get
            {
                if (this.Package == null)
                    return PackageConfigurationItemState.Unknown;

                if (this.Package.State == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Present)
                    return PackageConfigurationItemState.Installed;

                if (this.Package.State == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Obsolete 
                    || this.Package.State == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Superseded)
                    return PackageConfigurationItemState.Older;

                if (this.Package.State == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Absent)
                {
                    if (this.Package.Operation == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RelatedOperation.MinorUpdate
                        || this.Package.Operation == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RelatedOperation.MajorUpgrade)
                        return PackageConfigurationItemState.Newer;

                    return PackageConfigurationItemState.NotInstalled;
                }
                
                    
                return PackageConfigurationItemState.Unknown;
            }
        }
    }
}
