namespace Velvenor.NetCim6.BootImage.BootImageTool.Model.Enumeration
{
    /// <summary>
    /// Values start at 1, so default(BootImageArchitecture), which is 0, matches no member.
    /// </summary>
    public enum BootImageArchitecture
    {
        /// <summary>
        /// 64 bit architecture.
        /// </summary>
        x64 = 1,

        /// <summary>
        /// 32 bit architecture.
        /// </summary>
        x86 = 2
    }
}
