/*
 * Vendor GUIDs for VirtualStorageType; Microsoft is the vendor set whenever a virtual disk is
 * opened or created.
 */
namespace Velvenor.IO
{
    using System;

    public class VirtualHardDiskVendor
    {
        /// <summary>
        /// Unknown.
        /// </summary>
        public static Guid Unknown = Guid.Empty;

        /// <summary>
        /// Microsoft
        /// </summary>
        public static Guid Microsoft = new Guid("EC984AEC-A0F9-47e9-901F-71415A66345B");
    }
}
