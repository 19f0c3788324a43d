/*
 * Reports whether the OS major version is at least 6 and whether the current Windows identity is
 * in the built-in Administrators role.
 */
using System;
using System.Security.Principal;

namespace Velvenor.NetCim6.Setup.UI
{
    public class UserElevation
    {
        public static bool OperatingSystemSupportsUac { get { return Environment.OSVersion.Version.Major >= 6; } }

        public static bool UserIsElevated
        {
            get
            {
                // Checks the token of the current process identity, so the answer reflects how
                // this process was started.
                var principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
        }
    }
}
