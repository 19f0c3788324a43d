/*
 * Lists the language values En and De, with Unknown first as zero.
 */
using System.Web;

namespace Velvenor.NetcimGui.Utils
{
    public enum Language { Unknown, En, De, };
}
