/*
 * Defines package summary states, per-package states and entity types as bit values, each with a
 * zero member: Unknown or Empty.
 */
using System.Web;

namespace Velvenor.NetcimGui.Utils
{
    public enum PackageSummaryStateEnum{Unknown=0, NotAssigned=1, Distributing=2, Distributed=4, Failed=8}
    public enum PackageStateEnum { Unknown=0, Planned=1, WaitingDistribute=2, Distributing=4, Distributed=8, Failed=16, Canceled=32}
    public enum PackageEntityTypeEnum { Empty=0, Unknown=1, VirtualOS=2, DeploymentAction=4, DriverCollection=8, BootImage=16 }
}
