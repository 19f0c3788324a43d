/*
 * Serializable task outcome: Pending as the zero default, then Completed or Failed.
 */
using System;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    [Serializable]
    public enum TaskState
    {
        Pending = 0,
        Completed,
        Failed
    }
}
