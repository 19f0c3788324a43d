/*
 * Validates that every item of a collection implements INamingContainer and that no two items
 * share a non-empty Name.
 */
using Velvenor.NetCim6.Common;
using System;
using System.Collections;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Web;

namespace Velvenor.NetcimGui.Utils.Validation
{
    /// <summary>
    /// Check unique property 'Name' of the collection items
    /// </summary>
    public class UniqueNamingAttribute : ValidationAttribute
    {
        public UniqueNamingAttribute():base()
        {
        }

        #region Overrides of ValidationAttribute

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // Null and non-enumerable values fail; an empty collection passes, since All is true
            // when there are no items.
            if (value is IEnumerable)
            {
                var collection = ((IEnumerable)value).Cast<object>();
                // Null or empty names are dropped before grouping, so several unnamed items pass;
                // the default string comparison is case-sensitive, so "A" and "a" count as
                // different names.
                if (collection.All(e => e is INamingContainer) && collection.Cast<INamingContainer>().Select(n => n.Name).Where(name => !string.IsNullOrEmpty(name)).GroupBy(name => name).All(g => g.Count() == 1))
                {
                    return ValidationResult.Success;
                }
            }

            // The failure message needs ErrorMessageResourceType and ErrorMessageResourceName both
            // set.
            return new ValidationResult(ErrorMessageResourceType.GetProperty(ErrorMessageResourceName, BindingFlags.Public | BindingFlags.Static).GetValue(null).ToString());
        }

        #endregion
    }
}
