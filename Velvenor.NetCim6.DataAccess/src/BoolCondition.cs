using System;

namespace Velvenor.NetCim6.DataAccess
{
    internal class BoolCondition : AbstractCondition
    {
        private readonly string propertyName;
        private readonly bool value;

        public BoolCondition(string propertyName, bool value)
        {
            if (String.IsNullOrEmpty(propertyName)) throw new ArgumentNullException("propertyName");

            this.propertyName = propertyName;
            this.value = value;
        }

        public override string ToConditionString()
        {
            return string.Format("{0}={1}", propertyName, value);
        }
    }
}
