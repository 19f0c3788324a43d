/*
 * Defines job states as bit values with Unknown at 0, plus job types.
 */
using System.Web;

namespace Velvenor.NetcimGui.Utils
{
    public enum HostJobStateEnum
    {
        Unknown = 0,
        Pending = 1,
        Running = 2,
        Succeeded = 4,
        Failed = 8,
        Canceled = 16,
    };

    public enum HostJobTypeEnum { Unknown, Deployment, RapidRecovery }
}
