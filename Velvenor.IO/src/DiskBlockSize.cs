namespace Velvenor.IO
{
    using System;

    /// <summary>
    /// Holds block sizes in bytes for the create parameters; zero lets the virtual disk provider
    /// pick its own block size.
    /// </summary>
    public class DiskBlockSize
    {
        /// <summary>
        /// Default block size.
        /// </summary>
        public const UInt32 Default = 0;

        /// <summary>
        /// Block size of 512KB.
        /// </summary>
        public const UInt32 Size512KB = 524288;

        /// <summary>
        /// Block size of 2MB.
        /// </summary>
        public const UInt32 Size2MB = 2097152;
    }
}
