/*
 * Flags, so an item can be marked for install, uninstall, both (3) or neither.
 */
using System;

namespace Velvenor.NetCim6.Setup.UI.ViewModel
{
    [Flags]
    public enum ViewItemMode
    {
        None,
        Install = 1,
        Uninstall = 2
    }
}
