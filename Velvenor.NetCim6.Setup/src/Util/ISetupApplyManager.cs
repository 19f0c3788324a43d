/*
 * Execute starts the apply phase. Progress is reported through events: one when each package
 * begins, one when it completes, and one when the whole apply completes.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Windows;

namespace Velvenor.NetCim6.Setup.Util
{
    internal interface ISetupApplyManager
    {
        void Execute();

        event EventHandler<ApplyCompletedEventArgs> Completed;

        event EventHandler<ApplyPackageBeginEventArgs> PackageBegin;

        event EventHandler<ApplyPackageCompletedEventArgs> PackageCompleted;
    }
}
