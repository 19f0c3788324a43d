/*
 * Bit flags, combinable with OR, that choose which stock icon variant and data to request.
 */
using System;

namespace Velvenor.NetCim6.Setup.UI
{
    [Flags]
    public enum StockIconOptions : uint
    {
        Small = 0x000000001,
        ShellSize = 0x000000004,

        Handle = 0x000000100,
        SystemIndex = 0x000004000,
        LinkOverlay = 0x000008000,
        Selected = 0x000010000
    }
}
