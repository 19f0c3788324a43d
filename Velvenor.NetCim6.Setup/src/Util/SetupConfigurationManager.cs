/*
 * Holds the setup's configuration: product details, engine-backed string variables, and the groups
 * of package items that the user picks actions for. SetPackageConfigurationItemGroups must run
 * first, because it binds each item to a bundle package and stores the groups that
 * SetInitialActions and GetPackagesRequestState read. SetInitialActions seeds each group's action
 * from the launch action. GetPackagesRequestState then turns the items' actions into a per-package
 * request state map. Configuration variables are read from the engine once in
 * AddConfigurationVariable and can later be overwritten by SetConfigurationVariable.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Velvenor.NetCim6.Setup.Util {
    public class SetupConfigurationManager {
        private readonly BootstrapperApplication bootstrapperApplication;
        private readonly BootstrapperApplicationData bootstrapperApplicationData;

        public SetupConfigurationManager(BootstrapperApplication bootstrapperApplication, BootstrapperApplicationData bootstrapperApplicationData) {
            this.bootstrapperApplication = bootstrapperApplication;
            this.bootstrapperApplicationData = bootstrapperApplicationData;
            ConfigurationVariables = new Dictionary<string, ConfigurationVariable>();
        }

        public void SetPackageConfigurationItemGroups(IEnumerable<PackageConfigurationItemGroup> packageConfigurationGroups) {

            foreach (var itemGroup in packageConfigurationGroups) {
                foreach (var packageItem in itemGroup.PackageItems) {
                    // Matching is by prefix, so item ID "App" matches both "App" and "AppX64".
                    // More than one installable match throws, and no match leaves the item with a
                    // null package.
                    var packages = bootstrapperApplicationData.Bundle.Packages.Where(x => x.ID.StartsWith(packageItem.ID) && x.Installable);
                    if (packages.Count() > 1) {
                        throw new System.Exception(string.Format("Found more than one installable matching package for ID '{0}'.", packageItem.ID));
                    }
                    packageItem.SetPackage(packages.SingleOrDefault());
                }
            }

            PackageConfigurationItemGroups = packageConfigurationGroups;

        }

        public string ProductName { get; set; }
        public System.Version ProductVersion { get; set; }
        public string LogFilePath { get; set; }
        /// <summary>
        /// Keyed by engine variable name and filled only through AddConfigurationVariable, which
        /// throws on a repeated key.
        /// </summary>
        public IDictionary<string, ConfigurationVariable> ConfigurationVariables { get; private set; }
        public IEnumerable<PackageConfigurationItemGroup> PackageConfigurationItemGroups { get; private set; }

        /// <summary>
        /// Builds the package ID to request state map used while planning. A duplicate package ID
        /// makes Add throw, and an item with no bound package is left out of the map.
        /// </summary>
        public Dictionary<string, RequestState> GetPackagesRequestState() {
            var requestStates = new Dictionary<string, RequestState>();
            foreach(var itemGroup in this.PackageConfigurationItemGroups) {
                foreach(var packageItem in itemGroup.PackageItems) {

                    // Starts as None, so an installable item whose action is none of the three
                    // cases below is requested as None.
                    RequestState packageState = RequestState.None;

                    if(packageItem.Installable) {
                        switch(packageItem.Action) {
                            case PackageConfigurationItemAction.Present:
                                packageState = RequestState.Present;
                                break;
                            case PackageConfigurationItemAction.Repair:
                                packageState = RequestState.Repair;
                                break;
                            case PackageConfigurationItemAction.Absent:
                                packageState = RequestState.Absent;
                                break;
                        }
                    }
                    else {
                        // An item that is not installable is always requested Absent, whatever its
                        // chosen action.
                        packageState = RequestState.Absent;
                    }

                    // An item the bundle has no package for has nothing to plan.
                    if (packageItem.Package != null)
                        requestStates.Add(packageItem.Package.ID, packageState);

                }
                
            }
            return requestStates;
        }

        /// <summary>
        /// Picks each group's starting action from how the setup was launched. A group whose
        /// available actions lack the matching one keeps its current action.
        /// </summary>
        public void SetInitialActions(LaunchAction action) {

            foreach(var itemGroup in this.PackageConfigurationItemGroups) {

                if(itemGroup.Installable) {
                    if(action == LaunchAction.Install) {
                        if(itemGroup.AvailableActions.Contains(PackageConfigurationItemAction.Present))
                            itemGroup.SetAction(PackageConfigurationItemAction.Present);
                    }
                    else if(action == LaunchAction.Repair) {
                        if(itemGroup.AvailableActions.Contains(PackageConfigurationItemAction.Repair))
                            itemGroup.SetAction(PackageConfigurationItemAction.Repair);
                    }
                    else if(action == LaunchAction.Uninstall) {
                        if(itemGroup.AvailableActions.Contains(PackageConfigurationItemAction.Absent))
                            itemGroup.SetAction(PackageConfigurationItemAction.Absent);
                    }
                    else if(action == LaunchAction.Modify) {
                        // For Modify, a group with any item installed, newer or older is set
                        // Present. Otherwise a group with any item not installed is set Absent,
                        // and a group matching neither is left unchanged.
                        if(itemGroup.PackageItems.Any(x => x.State == PackageConfigurationItemState.Installed || x.State == PackageConfigurationItemState.Newer || x.State == PackageConfigurationItemState.Older)) {
                            itemGroup.SetAction(PackageConfigurationItemAction.Present);
                        }
                        else if(itemGroup.PackageItems.Any(x => x.State == PackageConfigurationItemState.NotInstalled)) {
                            itemGroup.SetAction(PackageConfigurationItemAction.Absent);
                        }
                    }
                }
                else {
                    // Groups that cannot be installed are forced to Absent for every launch
                    // action.
                    itemGroup.SetAction(PackageConfigurationItemAction.Absent);
                }

            }

        }

        /// <summary>
        /// Reads the engine's string variable, formats it through the engine, and falls back to
        /// defaultValue (or empty) when the result is empty. For example, an unset key with default
        /// "x" gives Value "x" and IsDefaultValue true.
        /// </summary>
        public void AddConfigurationVariable(string key, string defaultValue = null) {

            var isDefaultValue = false;

            var engineValue = this.bootstrapperApplication.Engine.StringVariables.Contains(key) ? this.bootstrapperApplication.Engine.StringVariables[key] : string.Empty;
            var value = engineValue;

            if (!string.IsNullOrEmpty(engineValue)) {
                value = bootstrapperApplication.Engine.FormatString(engineValue);
            }

            if (string.IsNullOrEmpty(value)) {
                value = defaultValue == null ? string.Empty : defaultValue;
                isDefaultValue = true;
            }

            var variable = new ConfigurationVariable()
            {
                Value = value,
                IsDefaultValue = isDefaultValue
            };

            // Add throws if the key was already added, so each key can be registered only once.
            this.ConfigurationVariables.Add(key, variable);

        }

        /// <summary>
        /// Throws KeyNotFoundException for a key never added. Any value set here, even an empty
        /// one, counts as user-set.
        /// </summary>
        public void SetConfigurationVariable(string key, string value) {
            this.ConfigurationVariables[key].Value = value;
            this.ConfigurationVariables[key].IsDefaultValue = false;
        }

    }
}
