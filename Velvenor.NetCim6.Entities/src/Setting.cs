/*
 * Holds one named string setting with a read-only flag; it has no relations.
 */
namespace Velvenor.NetCim6.Entities
{
    public partial class Setting
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public bool IsReadOnly { get; set; }
    }
}
