namespace Velvenor.NetCim6.DataAccess
{
    internal class StringContainsCondition : AbstractCondition
    {
        private readonly string propertyName;
        private readonly string pattern;

        public StringContainsCondition(string propertyName, string pattern)
        {
            this.propertyName = propertyName;
            this.pattern = pattern;
        }

        public override string ToConditionString()
        {
            return string.Format("{0}.Contains(\"{1}\")", propertyName, pattern == null ? null : pattern.Replace("\"", "\"\""));
        }
    }
}
