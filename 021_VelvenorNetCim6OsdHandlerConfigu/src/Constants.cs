using System.Configuration;

namespace Velvenor.NetCim6.OsdHandler.Configuration
{
    internal class Constants
    {
        internal static readonly string Key = "REPLACE_WITH_BASE64_KEY";
        internal static readonly string IV = "REPLACE_WITH_BASE64_IV";
    }
}
