namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// Implementations decide by checking the boot volume mount, not by reading boot manager state.
    /// </summary>
    public interface ICheckBootImageStartedLocally
    {
        /// <summary>
        /// Checks if a boot image was started from local Windows Boot Manager. 
        /// Actually, this method checks if boot volume is mounted to net cim volume.
        /// </summary>
        bool CheckBootImageStartedLocally();
    }
}
