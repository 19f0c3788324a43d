/*
 * Pairs a variable value with a flag marking whether it is the default.
 */
namespace Velvenor.NetCim6.Setup.Util
{
    public class ConfigurationVariable
    {
        public string Value { get; set; }
        public bool IsDefaultValue { get; set; }
    }
}
