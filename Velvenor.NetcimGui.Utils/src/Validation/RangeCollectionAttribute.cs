/*
 * Validates that a property holds a collection whose count lies between MinLength and MaxLength
 * inclusive, reading the failure message from a resource property.
 */
using System;
using System.Collections;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Web;

namespace Velvenor.NetcimGui.Utils.Validation
{
    public class RangeCollectionAttribute : ValidationAttribute
    {
        public RangeCollectionAttribute(int minLength = 0, int maxLength = Int32.MaxValue) : base()
        {
            MinLength = minLength;
            MaxLength = maxLength;
        }

        public int MinLength { get; set; }
        public int MaxLength { get; set; }

        #region Overrides of ValidationAttribute

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // Values that are not ICollection, including null, fail; e.g. with limits 1 to 3, a
            // two-item list passes and an empty one fails.
            if (value is ICollection)
            {
                var v = value as ICollection;
                if(v.Count >= MinLength && v.Count <= MaxLength)
                {
                    return ValidationResult.Success;
                }
            }

            // ErrorMessageResourceType and ErrorMessageResourceName must both be set, since the
            // message is read from that public static property.
            return new ValidationResult(ErrorMessageResourceType.GetProperty(ErrorMessageResourceName, BindingFlags.Public | BindingFlags.Static).GetValue(null).ToString());
        }

        #endregion
    }
}
