/*
 * Integer codes that tell apart two host group submit kinds: saving and adding content servers.
 */
using System.Web;

namespace Velvenor.NetcimGui.Utils.Const
{
    public static class HostGroupSubmitTypes
    {
        public const int Save = 1;
        public const int AddContentServers = 2;
    }
}
