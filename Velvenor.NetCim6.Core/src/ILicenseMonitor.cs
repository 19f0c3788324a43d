using System;
using Velvenor.NetCim6.Common.Licensing;

namespace Velvenor.NetCim6.Core
{
    /// <summary>
    /// Watches the licence and raises LicenseExpired; callers must dispose it.
    /// </summary>
    internal interface ILicenseMonitor : IDisposable
    {
        // Event can't be invoced from outside of the type but every class can subscribe.
        event EventHandler LicenseExpired;

        /// <summary>
        /// The licence data currently held by the monitor.
        /// </summary>
        LicenseInfo LicenseInfo { get; }

        void Start();

        void Stop();
    }
}
