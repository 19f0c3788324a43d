namespace Velvenor.IO
{
    using System;

    /// <summary>
    /// Holds sector sizes in bytes for the create parameters; 512 is the smallest value the create
    /// parameters accept.
    /// </summary>
    public class DiskSectorSize
    {
        /// <summary>
        /// Default sector size.
        /// </summary>
        public const UInt32 Default = 512;

        /// <summary>
        /// Sector size of 512B.
        /// </summary>
        public const UInt32 Size512B = 512;

        /// <summary>
        /// Sector size of 4096B.
        /// </summary>
        public const UInt32 Size4096B = 4096;
    }
}
