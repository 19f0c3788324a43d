/*
 * Flags enum of execution contexts; each value is a distinct bit, so values can be combined.
 */
using System;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    [Flags]
    public enum ExecContext
    {
        WinPE = 1,
        WindowsSetupSuccess = 2,
        WindowsSetupError = 4
    }
}
