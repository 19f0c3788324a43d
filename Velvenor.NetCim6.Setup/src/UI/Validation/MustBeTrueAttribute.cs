/*
 * Passes validation only for a boxed bool that is true; null, false and any other type fail.
 */
using System.ComponentModel.DataAnnotations;

namespace Velvenor.NetCim6.Setup.UI.Validation
{
    public class MustBeTrueAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            return value != null && value is bool && (bool)value;
        }
    }
}
