namespace Velvenor.NetCim6.OsdHandler.Model
{
    /// <summary>
    /// Mögliche Host-Firmwaretypen.
    /// </summary>
    public enum FirmwareType
    {
        /// <summary>
        /// Firmwaretyp des Hosts konnte nicht ermittelt werden.
        /// </summary>
        Unknown,

        /// <summary>
        /// Legacy-Firmware (BIOS).
        /// </summary>
        Legacy,

        /// <summary>
        /// UEFI-Firmware.
        /// </summary>
        Uefi,
    }
}
