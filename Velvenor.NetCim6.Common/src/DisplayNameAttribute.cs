namespace Velvenor.NetCim6.Common
{
    /// <summary>
    /// Readable name of an enum member.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class DisplayNameAttribute : System.Attribute
    {
        public DisplayNameAttribute(string displayName)
        {
            DisplayName = displayName;
        }

        public string DisplayName { get; private set; }
    }
}
