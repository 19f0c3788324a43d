/*
 * Lists variable option kinds text, bool and option, with Unknown as zero.
 */
using System.Web;

namespace Velvenor.NetcimGui.Utils
{
    public enum VariableOptionType
    {
        Unknown,
        Text,
        Bool,
        Option,
    }
}
