/*
 * UI-side enums for overall setup progress, the action chosen for a component and its detected
 * install state.
 */
using System.ComponentModel;

namespace Velvenor.NetCim6.Setup.UI.Model
{
    public enum SetupState
    {
        Unknown, InProgress, Error, Success
    }

    /// <summary>
    /// Lists the same four values in the same order as PackageConfigurationItemAction, and
    /// DisplayName gives each value's label.
    /// </summary>
    public enum SetupComponentAction
    {
        [DisplayName("Unknown")]
        Unknown,
        [DisplayName("Install/Leave if installed")]
        Present,
        [DisplayName("Repair")]
        Repair,
        [DisplayName("Don't install/Uninstall if installed")]
        Absent
    }

    /// <summary>
    /// Lists the same five values in the same order as PackageConfigurationItemState.
    /// </summary>
    public enum SetupComponentState
    {
        [DisplayName("Unknown")]
        Unknown,
        [DisplayName("Installed")]
        Installed,
        [DisplayName("Older (Downgrade)")]
        Older,
        [DisplayName("Newer (Upgrade)")]
        Newer,
        [DisplayName("Not installed")]
        NotInstalled
    }
}
