/*
 * Lists console OS versions; values follow declaration order, starting at Unknown = 0.
 */
using System.Web;

namespace Velvenor.NetcimGui.Utils
{
    public enum OsVersionEnum
    {
        Unknown,
        Win7,
        Win8,
        Win81,
        Win2008R2,
        Win10,
        Win10Srv,
        Win2012,
        Win2012R2,
    };
}
