/*
 * Holds fixed defaults grouped by area: a template workbook file name, a host group boot menu
 * timeout of 5 and a default variable type of 2.
 */
namespace Velvenor.NetcimGui.Utils
{
    public static class Config
    {
        public static class Host
        {
            public const string TemplateFileName = "Template.xlsx";
        }
        public static class HostGroup
        {
            public const int BootMenuTimeoutDefault = 5;
        }
        public static class Variable
        {
            public const int VariableTypeDefault = 2;
        }
    }
}
