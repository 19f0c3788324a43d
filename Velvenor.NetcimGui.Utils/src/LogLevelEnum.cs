/*
 * Log levels as bit values, so several can be combined; Unknown is 0.
 */
using System.Web;

namespace Velvenor.NetcimGui.Utils
{
    public enum LogLevelEnum
    {
        Unknown=0,
        Debug = 1,
        Info = 2,
        Warning = 4,
        Error = 8,
        Fatal = 16,
    }
}
