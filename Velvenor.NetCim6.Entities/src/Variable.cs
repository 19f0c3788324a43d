/*
 * Describes a variable of one deployment sequence, with a type, names, SortOrder and a Value. It
 * links to its options and to the per-host values set for it.
 */
namespace Velvenor.NetCim6.Entities
{
    using System;
    using System.Collections.Generic;
    
    public partial class Variable
    {
        public Variable()
        {
            // Both collections start empty, so options and host values can be added before saving.
            this.Option = new HashSet<Option>();
            this.VariableValue = new HashSet<VariableValue>();
        }
    
        public int ID { get; set; }
        public int DeploymentSequenceID { get; set; }
        public int Type { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public int SortOrder { get; set; }
        public string Value { get; set; }
    
        public virtual DeploymentSequence DeploymentSequence { get; set; }
        public virtual ICollection<Option> Option { get; set; }
        public virtual ICollection<VariableValue> VariableValue { get; set; }
    }
}
