/*
 * Read-only deployment sequence settings, including a virtual OS version id, unattend XML, a list
 * of uniquely named variables and an indexed list of deployment action ids.
 */
using System.Collections.Generic;

namespace Velvenor.NetCim6.Common.DeploymentSequenceManagement
{
    public interface IDeploymentSequenceAttributes
    {
        string Name { get; }
        string Description { get; }
        int VirtualOSVersionID { get; }
        string UnattendXml { get; }
        UniqueNamingList<AbstractVariable> Variables { get; }
        IList<int> DeploymentActionIDs { get; }
    }
}
