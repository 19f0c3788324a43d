/*
 * Serializable resource change state: Unknown by default, otherwise New or Modified.
 */
using System;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    [Serializable]
    public enum ResourceState
    {
        Unknown = 0,
        New,
        Modified
    }
}
