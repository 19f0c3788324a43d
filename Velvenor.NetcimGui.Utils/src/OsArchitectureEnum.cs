/*
 * Lists the console OS architectures x86 and x64, with Unknown as zero.
 */
using System.Web;

namespace Velvenor.NetcimGui.Utils
{
    public enum OsArchitectureEnum
    {
        Unknown,
        x86,
        x64
    }
}
