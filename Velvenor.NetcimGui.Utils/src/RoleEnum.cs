/*
 * Role flags that can be combined; Unauthorized is 0, the empty combination.
 */
using System;
using System.Web;

namespace Velvenor.NetcimGui.Utils
{
    [Flags]
    public enum RoleEnum
    {
        Unauthorized = 0,
        Administrator = 1,
        User = 2,
        ContentServer = 4,
        PxeServer = 8,
        OsdHandler = 16,
    };
}
