/*
 * Integer codes for variable kinds boolean, string and options; Config's default of 2 matches
 * String.
 */
using System;
using System.Web;

namespace Velvenor.NetcimGui.Utils.Const
{
    public static class VariableTypes
    {
        public const int Boolean = 1;
        public const int String = 2;
        public const int Options = 3;
    }
}
