/*
 * Holds the Base64 key and IV that CryptoHelper decodes on every encryption and decryption.
 */
using System.Configuration;

namespace Velvenor.NetCim6.OsdHandler.Configuration
{
    internal class Constants
    {
        internal static readonly string Key = "Y3DW5IX3Qd6k1/GJnDWR6HAFcmtQhfWEu16dvKeAGUQ=";
        internal static readonly string IV = "lLEDo5x+KtkRa1pW3pdb3Q==";
    }
}
