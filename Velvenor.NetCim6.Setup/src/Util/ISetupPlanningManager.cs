/*
 * Plans a launch action using the requested state for each package named in the dictionary. The
 * outcome comes back through the Completed event instead of a return value.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Collections.Generic;
using System.Windows;

namespace Velvenor.NetCim6.Setup.Util
{
    public delegate void PlanningCompletedEventHandler(object sender, PlanningCompletedEventArgs e);

    public interface ISetupPlanningManager
    {
        void Execute(LaunchAction action, Dictionary<string, RequestState> packagesRequestState);

        event PlanningCompletedEventHandler Completed;
    }
}
