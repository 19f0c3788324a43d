/*
 * Describes one option of a variable, with a display name, a SortOrder among the variable's
 * options and an IsDefault flag.
 */
namespace Velvenor.NetCim6.Entities
{
    public partial class Option
    {
        public int ID { get; set; }
        public int VariableID { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public int SortOrder { get; set; }
        public bool IsDefault { get; set; }
    
        public virtual Variable Variable { get; set; }
    }
}
