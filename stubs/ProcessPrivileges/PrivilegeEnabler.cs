// Stands in for ProcessPrivileges (Windows token privileges): the PrivilegeEnabler and Privilege members the boot
// image tool calls. This machine has no Windows token privileges to enable, so enabling them does nothing.
using System;
using System.Diagnostics;

namespace ProcessPrivileges
{
    public enum Privilege
    {
        Backup,
        Restore,
        TakeOwnership,
    }

    /// <summary>
    /// Enables the privileges for the process while it lives, and disables them when disposed.
    /// </summary>
    public sealed class PrivilegeEnabler : IDisposable
    {
        public PrivilegeEnabler(Process process, params Privilege[] privileges)
        {
            if (process == null)
            {
                throw new ArgumentNullException(nameof(process));
            }
        }

        public void Dispose()
        {
        }
    }
}
