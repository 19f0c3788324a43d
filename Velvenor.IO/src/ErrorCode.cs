namespace Velvenor.IO
{
    using System;

    /// <summary>
    /// Holds Win32 and virtual disk status codes compared against the unsigned results of the
    /// native calls.
    /// </summary>
    public class ErrorCode
    {
        /// <summary>
        /// The operation completed successfully.
        /// </summary>
        public const UInt32 Success = 0x0;

        /// <summary>
        /// The specified device is not available (the virtual disk is not attached).
        /// </summary>
        public const UInt32 ResourceNotAvailable = 0x00000037;

        /// <summary>
        /// The data area passed to a system call is too small.
        /// </summary>
        public const UInt32 InsufficientBuffer = 0x0000007A; // ERROR_INSUFFICIENT_BUFFER

        // Virtual HardDisk oriented Error Codes => http://msdn.microsoft.com/en-us/library/windows/desktop/dd440713(v=vs.85).aspx

        /// <summary>
        /// The VHD type cannot be determined or operation is not supported.
        /// </summary>
        public const UInt32 VhdInvalidType = 0xC03A001B;
    }
}
