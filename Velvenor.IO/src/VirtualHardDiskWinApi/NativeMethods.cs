namespace Velvenor.IO.VirtualHardDiskWinApi
{
    using Microsoft.Win32.SafeHandles;
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// Declares the P/Invoke entry points; the virtdisk functions return Win32 error codes directly
    /// instead of setting the last error.
    /// </summary>
    internal class NativeMethods
    {
        /// <summary>
        /// The virtdisk.dll provides the virtual hard disk application programming interface (API) functions.
        /// </summary>
        private const string VirtualDiskDllName = "virtdisk.dll";

        /// <summary>
        /// The advapi32.dll uses the Security Account Manager and the local security authority to support 
        /// logon and account management. 
        /// </summary>
        private const string AdvApi32DllName = "advapi32";

        #region virtdisk.h Native Methods

        /// <summary>
        /// Returns a Win32 error code and fills the handle; the string path is marshalled as UTF-16
        /// because of the Unicode charset.
        /// </summary>
        [DllImport(VirtualDiskDllName, CharSet = CharSet.Unicode)]
        public static extern UInt32 CreateVirtualDisk(
            // Purpose: Specifies the virtual disk type and provider.
            [In, Out] ref VirtualStorageType virtualStorageType,
            // Purpose: Specifies the path of the backing store.
            [In] String path,
            // Purpose: The permissions to grant the handle that results from a successful create operation. 
            [In] VirtualDiskAccessMask virtualDiskAccessMask,
            // Purpose: A pointer to a SECURITY_DESCRIPTOR structure that describes the security descriptor to associate with the new virtual disk.
            [In, Out] ref SecurityDescriptor securityDescriptor,
            // Purpose: Flags specifying the virtual disk creation options, providing details about the virtual hard disk (VHD) that is created, or indicating how parameters are specified.
            [In] CreateVirtualDiskFlag flags,
            // Purpose: Reserved; must be set to zero.
            [In] UInt32 providerSpecificFlags,
            // Purpose: A union containing the parameters for virtual storage disk creation.
            [In, Out] ref CreateVirtualDiskParameters parameters,
            // Purpose: An optional pointer to an OVERLAPPED structure that the caller submits to enable asynchronous operations on virtual disks.
            [In] IntPtr overlapped,
            // If successful, the function sets the handle pointed to by the Handle to the handle associated with the open virtual disk. 
            // This handle is used independently of the handle returned by CreateFile on the same .vhd/.vhdx file. It is also used as a parameter to defer virtual disk operations to the storage stack.
            // On failure, it sets the handle to INVALID_HANDLE_VALUE.
            out SafeFileHandle handle);

        /// <summary>
        /// The returned handle must be closed by the caller; every method in VirtualHardDisk closes
        /// it right after use.
        /// </summary>
        [DllImport(VirtualDiskDllName, CharSet = CharSet.Unicode)]
        public static extern uint OpenVirtualDisk(
            // Purpose: Specifies the virtual disk type and provider.
            ref VirtualStorageType virtualStorageType,
            // Purpose: Specifies the path of the backing store.
            String path,
            // Purpose: This value specifies what kind of access the caller requires. If the virtual disk is shared, only one caller can obtain a given combination of these rights.
            VirtualDiskAccessMask virtualDiskAccessMask,
            // Purpose: Opening options.
            OpenVirtualDiskFlag flags,
            // Purpose: A union containing the parameters for opening a virtual disk.
            ref OpenVirtualDiskParameters parameters,
            // Purpose: On successful completion, the handle is filled with the file handle value that can be used in subsequent calls for the actual open operation.
            out SafeFileHandle handle);

        /// <summary>
        /// On ERROR_INSUFFICIENT_BUFFER the size argument is updated in place, which is why it is
        /// passed by reference.
        /// </summary>
        [DllImport(VirtualDiskDllName, CharSet = CharSet.Unicode)]
        public static extern uint GetVirtualDiskPhysicalPath(
            // Purpose: A pointer or handle to the open .vhd/.vhdx file, typically returned by either CreateVirtualDisk or OpenVirtualDisk.
            [In] SafeFileHandle virtualDiskHandle,
            // Purpose: The size of the buffer, if provided, in bytes.
            [In, Out] ref Int32 diskPathSizeInBytes,
            // Purpose: A pointer to a buffer that receives the path of the virtual disk device.
            [Out] StringBuilder diskPath);

        /// <summary>
        /// The parameters are passed by reference so that they are marshalled as a pointer.
        /// </summary>
        [DllImport(VirtualDiskDllName, CharSet = CharSet.Unicode)]
        public static extern uint AttachVirtualDisk(
            // Purpose: A handle, returned by CreateVirtualDisk or OpenVirtualDisk, providing access to an open instance of a .vhd/.vhdx file.
            SafeFileHandle virtualDiskHandle,
            // Purpose: An optional pointer to a SECURITY_DESCRIPTOR to apply to the attached virtual disk; if null, the security descriptor of the image file is used.
            IntPtr securityDescriptor,
            // Purpose: Specifies an operation flag defined as part of the ATTACH_VIRTUAL_DISK_FLAG enumeration.
            AttachVirtualDiskFlag flags,
            // Purpose: Reserved. Set to zero.
            uint providerSpecificFlags,
            // Purpose: A pointer to ATTACH_VIRTUAL_DISK_PARAMETERS structure.
            ref AttachVirtualDiskParameters parameters,
            // Purpose: An optional pointer to an OVERLAPPED structure.
            IntPtr overlapped);

        /// <summary>
        /// Only the None flag is declared for detaching, and the provider flags must be zero.
        /// </summary>
        [DllImport(VirtualDiskDllName, CharSet = CharSet.Unicode)]
        public static extern uint DetachVirtualDisk(
            // Purpose: A handle, returned by CreateVirtualDisk, OpenVirtualDisk, or GetVirtualDiskInformation, providing access to an open instance of a .vhd/.vhdx file.
            [In] SafeFileHandle virtualDiskHandle,
            // Purpose: Flags specifying additional virtual disk detach operations.
            [In] DetachVirtualDiskFlag flags,
            // Purpose: Reserved; must be set to zero.
            [In] UInt32 providerSpecificFlags);

        #endregion

        #region advapi32.dll Native Methods

        /// <summary>
        /// SetLastError is on because this call reports failure through a false return value and
        /// the thread's last error.
        /// </summary>
        [DllImport(AdvApi32DllName, SetLastError=true)]
        public static extern bool InitializeSecurityDescriptor(
            // Purpose: Security descriptors contain the security information associated with an object.
            out SecurityDescriptor pSecurityDescriptor,
            // Purpose: Application must set this parameter to SECURITY_DESCRIPTOR_REVISION.
            [In] UInt32 dwRevision);

        #endregion
    }
}
