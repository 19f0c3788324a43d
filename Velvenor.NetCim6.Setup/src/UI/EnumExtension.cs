/*
 * Turns an enum value into text, preferring the string from its DisplayNameAttribute and otherwise
 * falling back to the value's own ToString.
 */
using System;
using System.Reflection;

namespace Velvenor.NetCim6.Setup.UI {
    public static class EnumExtension {

        public static string ToDisplayName(this Enum enumeration) {
            var type = enumeration.GetType();

            // A combined flags value or an undefined number matches no member name, so its plain
            // ToString is returned.
            var memInfo = type.GetMember(enumeration.ToString());
            if (memInfo.Length == 0)
                return enumeration.ToString();

            var attributes = memInfo[0].GetCustomAttributes(typeof(DisplayNameAttribute), false);

            if (attributes.Length == 0)
                return enumeration.ToString();

            var attribute = attributes[0] as DisplayNameAttribute;

            return attribute.DisplayName;
        }

    }
}
