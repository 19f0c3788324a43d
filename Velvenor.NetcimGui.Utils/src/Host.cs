/*
 * Defines host state flags, with Unknown starting at 1, and the list of host actions.
 */
using System;
using System.Web;

namespace Velvenor.NetcimGui.Utils
{
    [Flags]
    public enum HostStateEnum { Unknown=1, Pending=2, Running=4, Succeeded=8, Failed=16, Canceled=32}

    public enum HostActions { Unknown, FullDeployment, UpdateDeployment, RapidRecovery, WakeOnLan, ResetConfigChange }
}
