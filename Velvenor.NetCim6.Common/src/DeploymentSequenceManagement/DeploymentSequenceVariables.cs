/*
 * Defines the typed variables a deployment sequence can carry, plus the DeploymentSequence entity
 * itself. AbstractVariable holds the shared identity fields, fixes VariableType and Name at
 * construction, and exposes StringValue through the subclass's GetStringValue. BoolVariable,
 * TextVariable and OptionVariable each add their value and fold it into Equals and GetHashCode
 * after the base comparison. The KnownType list lets the data contract serializer carry these
 * subclasses where AbstractVariable is declared. DeploymentSequence extends the attribute set with
 * an ID, a creation time and a reference count, and extends equality to match.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.DeploymentSequenceManagement
{
    [DataContract]
    [KnownType(typeof(BoolVariable))]
    [KnownType(typeof(OptionVariable))]
    [KnownType(typeof(TextVariable))]
    public abstract class AbstractVariable : INamingContainer
    {
        /// <summary>
        /// These checks run only for objects built in code, because the data contract serializer
        /// creates instances without calling a constructor.
        /// </summary>
        protected AbstractVariable(VariableType variableType, string name)
        {
            // An empty name is refused as well as a null one, both with ArgumentNullException.
            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            this.VariableType = variableType;
            this.Name = name;
            this.DisplayName = this.Name; // DisplayName defaults to Name
        }

        /// <summary>
        /// The private setters on VariableType and Name leave them as the constructor set them. The
        /// serializer can still fill them because they are data members.
        /// </summary>
        [DataMember]
        public VariableType VariableType { get; private set; }

        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public string Name { get; private set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// Gives each variable a string form: "True" or "False" for a bool, the raw and possibly
        /// null text for a text variable, or the name of the default option.
        /// </summary>
        public string StringValue
        {
            get { return GetStringValue(); }
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            AbstractVariable abstractVariable = obj as AbstractVariable;

            if (abstractVariable == null)
            {
                return false;
            }

            // Object.Equals on the two ints boxes them and compares their values, giving the same
            // result as ==. Comparing VariableType means variables of different kinds never match
            // here.
            if (abstractVariable.VariableType != this.VariableType ||
                !Object.Equals(abstractVariable.ID, this.ID) ||
                String.Compare(abstractVariable.Name, this.Name) != 0 ||
                String.Compare(abstractVariable.DisplayName, this.DisplayName) != 0 ||
                String.Compare(abstractVariable.Description, this.Description) != 0)
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            return this.VariableType.GetHashCode() ^
                this.ID.GetHashCode() ^
                (this.Name != null ? this.Name.GetHashCode() : 0) ^
                (this.DisplayName != null ? this.DisplayName.GetHashCode() : 0) ^
                (this.Description != null ? this.Description.GetHashCode() : 0);
        }

        protected abstract string GetStringValue();
    }

    [DataContract]
    public class BoolVariable : AbstractVariable
    {
        public BoolVariable(string name, bool value = false)
            : base(VariableType.Bool, name)
        {
            this.Value = value;
        }

        [DataMember]
        public bool Value { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            BoolVariable boolVariable = obj as BoolVariable;

            if (boolVariable == null)
            {
                return false;
            }

            // The as-cast above already fails for another subclass, so base.Equals only has to add
            // the shared fields.
            if (!base.Equals(obj) || boolVariable.Value != this.Value)
            {
                return false;
            }
            
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^
                this.Value.GetHashCode();
        }

        protected override string GetStringValue()
        {
            return Value.ToString();
        }
    }

    /// <summary>
    /// Adds the stored identity and bookkeeping fields to the editable attributes. base.Equals
    /// compares those attributes, including the variable and action lists.
    /// </summary>
    [DataContract]
    public class DeploymentSequence : DeploymentSequenceAttributes
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public DateTime CreationTime { get; set; }

        [DataMember]
        public int ReferencedHostGroups { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            DeploymentSequence deploymentSequence = obj as DeploymentSequence;
            if (deploymentSequence == null)
            {
                return false;
            }

            // CreationTime is compared with DateTime's !=, which looks only at ticks and ignores
            // Kind.
            if (!base.Equals(obj) ||
                deploymentSequence.ID != this.ID ||
                deploymentSequence.CreationTime != this.CreationTime ||
                deploymentSequence.ReferencedHostGroups != this.ReferencedHostGroups)
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^
                this.ID.GetHashCode() ^
                this.CreationTime.GetHashCode() ^
                this.ReferencedHostGroups.GetHashCode();
        }

    }

    [DataContract]
    public class OptionVariable : AbstractVariable
    {
        /// <summary>
        /// The params array lets callers pass options inline, as new OptionVariable(name, a, b). A
        /// call with no options reaches the Length check and throws.
        /// </summary>
        public OptionVariable(string name, params Option[] options)
            : base(VariableType.Option, name)
        {
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }
            if (options.Length == 0)
            {
                throw new ArgumentException("At least one option is required");
            }

            // Any ArgumentException raised while creating or filling the list is rethrown with a
            // uniqueness message, keeping the original as the inner exception.
            try
            {
                this.Options = new UniqueNamingList<Option>();
                this.Options.AddRange(options);
            }
            catch (ArgumentException e)
            {
                throw new ArgumentException("Option names are not unique", e);
            }

            // Worked cases by IsDefault flags: [false, true, false] keeps the second option as
            // default, [false, false] makes the first the default, and [true, true] throws. After
            // construction exactly one option is the default.
            int defaultItemCount = this.Options.Count(x => x.IsDefault);

            if (defaultItemCount > 1)
            {
                throw new ArgumentException("More than one option are marked as default item");
            }

            if (defaultItemCount == 0)
            {
                this.Options.First().IsDefault = true;
            }
        }

        /// <summary>
        /// The private set keeps the list instance the constructor built, though its items can
        /// still change.
        /// </summary>
        [DataMember]
        public UniqueNamingList<Option> Options { get; private set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            OptionVariable optionVariable = obj as OptionVariable;

            if (optionVariable == null)
            {
                return false;
            }

            if (!base.Equals(obj))
            {
                return false;
            }

            // Same null and reference checks as the other list comparisons here. Mismatched nulls
            // fail, both null or the same reference pass, and otherwise the options are compared
            // in order.
            if ((optionVariable.Options == null && this.Options != null) ||
                (optionVariable.Options != null && this.Options == null) ||
                !ReferenceEquals(optionVariable.Options, this.Options) &&
                !optionVariable.Options.SequenceEqual(this.Options))
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            int hashCode = base.GetHashCode();
            if (this.Options != null)
            {
                foreach (Option option in this.Options)
                {
                    hashCode = hashCode ^ option.GetHashCode();
                }
            }

            return hashCode;
        }

        protected override string GetStringValue()
        {
            // Relies on the constructor having left exactly one option marked as default.
            return Options.SingleOrDefault(x => x.IsDefault).Name;
        }
    }

    [DataContract]
    public class TextVariable : AbstractVariable
    {
        public TextVariable(string name, string value = null)
            : base(VariableType.Text, name)
        {
            // A null value is allowed, and StringValue then returns null.
            this.Value = value;
        }

        [DataMember]
        public string Value { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            TextVariable textVariable = obj as TextVariable;

            if (textVariable == null)
            {
                return false;
            }

            if (!base.Equals(obj) || String.Compare(textVariable.Value, this.Value) != 0)
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^
                (this.Value != null ? this.Value.GetHashCode() : 0);
        }

        protected override string GetStringValue()
        {
            return Value;
        }
    }
}
