/*
 * Integer codes one through five that tell apart the submit kinds of a sequence form, such as
 * saving or creating or editing a variable or action.
 */
using System.Web;

namespace Velvenor.NetcimGui.Utils.Const
{
    public static class SequenceSubmitTypes
    {
        public const int Save = 1;
        public const int VariableCreate = 2;
        public const int VariableEdit = 3;
        public const int ChildAction = 4;
        public const int ActionEdit = 5;
    }
}
