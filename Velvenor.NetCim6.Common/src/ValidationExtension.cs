using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Velvenor.NetCim6.Common
{
    public static class ValidationExtension
    {
        /// <summary>
        /// Checks the data annotations of all properties and then IValidatableObject; empty means
        /// valid.
        /// </summary>
        public static ICollection<ValidationResult> Validate(this object obj)
        {
            var results = new List<ValidationResult>();
            Validator.TryValidateObject(obj, new ValidationContext(obj), results, true);
            return results;
        }
    }
}
