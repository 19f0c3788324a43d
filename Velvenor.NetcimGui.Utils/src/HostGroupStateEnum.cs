/*
 * Defines host group states as single bit values from 1 to 8.
 */
using System.Web;

namespace Velvenor.NetcimGui.Utils
{
    public enum HostGroupStateEnum { Unknown = 1, InProgress = 2, Failed = 4, Succeeded = 8}
}
