/*
 * Converts deployment sequence variables between the common model and the entity rows, in both
 * directions. CreateVariableEntity writes a variable and, for an option variable, one option row
 * per choice in list order. CreateVariable reads a row back, choosing the concrete variable class
 * from the stored type number and applying a string value to it.
 */
using System;
using System.Linq;
using Velvenor.NetCim6.Common.DeploymentSequenceManagement;

namespace Velvenor.NetCim6.DataAccess
{
    internal static class VariableBuilder
    {
        #region Public Methods

        /// <summary>
        /// Option variables store no value of their own; their choices become option rows.
        /// </summary>
        public static Entities.Variable CreateVariableEntity(AbstractVariable variable, int sortOrder)
        {
            var entity = new Entities.Variable()
            {
                Type = (int)variable.VariableType,
                Name = variable.Name,
                DisplayName = variable.DisplayName,
                Description = string.IsNullOrWhiteSpace(variable.Description) ? null : variable.Description,
                SortOrder = sortOrder,
                Value = variable.VariableType == VariableType.Option || string.IsNullOrEmpty(variable.StringValue) ? null : variable.StringValue
            };
            if (variable is OptionVariable optionVariable)
            {
                // The Select index becomes each option's sort order, e.g. choices A, B, C get 0, 1
                // and 2.
                entity.Option = optionVariable.Options.Select((x, i) => CreateOptionEntity(x, i)).ToList();
            }
            return entity;
        }

        public static Entities.Option CreateOptionEntity(Option option, int sortOrder)
        {
            return new Entities.Option() { Name = option.Name, DisplayName = option.DisplayName, SortOrder = sortOrder, IsDefault = option.IsDefault };
        }

        /// <summary>
        /// value is the stored string form (a host's value or the variable's own); for an option
        /// variable it names the chosen option, and null keeps the stored default.
        /// </summary>
        public static AbstractVariable CreateVariable(Entities.Variable entity, string value)
        {
            AbstractVariable variable;
            switch ((VariableType)entity.Type)
            {
                case VariableType.Bool:
                    // Any value other than "True" in some casing, null included, gives false.
                    variable = new BoolVariable(entity.Name, string.Equals(value, bool.TrueString, StringComparison.OrdinalIgnoreCase));
                    break;
                case VariableType.Option:
                    // Options are rebuilt in sort order; with a value given, only the option whose
                    // name matches it ignoring case is marked default, so an unknown name leaves
                    // none marked.
                    variable = new OptionVariable(entity.Name, entity.Option.OrderBy(x => x.SortOrder).Select(x => new Option(x.Name)
                    {
                        DisplayName = x.DisplayName,
                        IsDefault = value == null ? x.IsDefault : x.Name.Equals(value, StringComparison.InvariantCultureIgnoreCase)
                    }).ToArray());
                    break;
                default:
                    // Every type other than Bool and Option is read as text, keeping the value
                    // unchanged.
                    variable = new TextVariable(entity.Name, value);
                    break;
            }
            variable.ID = entity.ID;
            variable.DisplayName = entity.DisplayName;
            variable.Description = entity.Description;
            return variable;
        }

        #endregion
    }
}
