using System;

namespace Velvenor.NetCim6.DataAccess
{
    internal class DateTimeCondition : AbstractCondition
    {
        private readonly string propertyName;
        private readonly DateTime date;
        private readonly string s;

        public DateTimeCondition(string propertyName, DateTime dateTime, string s)
        {
            this.propertyName = propertyName;
            date = dateTime;
            this.s = s;
        }

        public override string ToConditionString()
        {
            return string.Format("{0}{1}DateTime({2})", propertyName, s, date.Ticks);
        }
    }
}
