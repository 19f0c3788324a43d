using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using GalaSoft.MvvmLight;

namespace Velvenor.NetCim6
{
    /// <summary>
    /// Base of the view models that check their properties against their DataAnnotations attributes
    /// (setup 027, OSD handler 032, boot image tool 001; each links this file). Every check raises
    /// ErrorsChanged, and callers read IsValid from it.
    /// </summary>
    public abstract class ViewModelBaseValidation : ViewModelBase, INotifyDataErrorInfo
    {
        private readonly Dictionary<string, List<string>> errors = new Dictionary<string, List<string>>();

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public bool HasErrors
        {
            get { return errors.Count > 0; }
        }

        public bool IsValid
        {
            get { return !HasErrors; }
        }

        public IEnumerable GetErrors(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return errors.Values.SelectMany(x => x).ToList();
            }

            List<string> propertyErrors;
            return errors.TryGetValue(propertyName, out propertyErrors) ? propertyErrors : null;
        }

        /// <summary>
        /// Checks every property that carries a validation attribute, with its current value.
        /// </summary>
        public void Validate()
        {
            foreach (var property in GetType().GetProperties().Where(p => p.IsDefined(typeof(ValidationAttribute), true)))
            {
                ValidateProperty(property.GetValue(this), property.Name);
            }
        }

        protected void ValidateProperty(object value, [CallerMemberName] string propertyName = null)
        {
            var results = new List<ValidationResult>();

            if (Validator.TryValidateProperty(value, new ValidationContext(this) { MemberName = propertyName }, results))
            {
                errors.Remove(propertyName);
            }
            else
            {
                errors[propertyName] = results.Select(x => x.ErrorMessage).ToList();
            }

            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
