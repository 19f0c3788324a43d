/*
 * Groups several configuration items under one ID and display name so a single choice can apply to
 * all of them. The group offers every action any member offers and, when one is chosen, passes it
 * down item by item.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvenor.NetCim6.Setup.Util
{
    public class PackageConfigurationItemGroup
    {
        /// <summary>
        /// ID and display name must be non-empty, or ArgumentException is thrown.
        /// </summary>
        public PackageConfigurationItemGroup(string id, string displayName, IEnumerable<PackageConfigurationItem> packageItems)
        {
            if (string.IsNullOrEmpty(id))
                throw new ArgumentException("id");

            if (string.IsNullOrEmpty(displayName))
                throw new ArgumentException("displayName");

            this.ID = id;
            this.DisplayName = displayName;
            this.PackageItems = packageItems;
        }

        public string ID { get; private set; }
        public string DisplayName { get; private set; }

        public bool Installable
        {
            // All is true on an empty sequence, so a group with no items counts as installable.
            get { return this.PackageItems.All(x => x.Installable); }
        }

        public IEnumerable<PackageConfigurationItem> PackageItems { get; private set; }

        public IEnumerable<PackageConfigurationItemAction> AvailableActions
        {
            // For example, one Installed item and one NotInstalled item together offer Present,
            // Repair and Absent.
            get { return this.PackageItems.SelectMany(x => x.AvailableActions).Distinct(); }
        }

        public PackageConfigurationItemAction Action { get; private set; }
        public void SetAction(PackageConfigurationItemAction action)
        {
            if (!this.AvailableActions.Contains(action))
                throw new ArgumentException("action");

            this.Action = action;

            foreach (var packageItem in this.PackageItems)
            {
                // Items that offer the chosen action take it directly. In the example above,
                // Repair goes to the Installed item, while the NotInstalled item receives Present
                // through the next branch.
                if (packageItem.AvailableActions.Contains(action))
                {
                    packageItem.SetAction(action);
                }
                else if (action == PackageConfigurationItemAction.Repair && packageItem.AvailableActions.Contains(PackageConfigurationItemAction.Present))
                {
                    //  If a package is to be repaired, while some package is absent, 
                    //  the absent package has to be installed or simply moved aside,
                    //  which is what (Install) action means.
                    packageItem.SetAction(PackageConfigurationItemAction.Present);
                }
                else
                {
                    packageItem.SetAction(PackageConfigurationItemAction.Unknown);
                }
            }
        }
    }
}
