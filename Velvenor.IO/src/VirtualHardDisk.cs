/*
 * Wraps the Win32 virtual disk API for one .vhd or .vhdx file: static factories create dynamic or
 * differencing images, and instances attach, detach and report whether the image is mounted. Each
 * operation opens a fresh native handle through Open, makes one virtdisk call, and closes the
 * handle before checking the result. Attach, Detach and the constructor each end by calling Init,
 * which queries the physical drive path and, apart from the constructor's defaults, is where
 * isAttached and physicalDrivePath are set. The cached state therefore reflects the last
 * successful call. Native failures surface as Win32Exception carrying the returned error code.
 */
namespace Velvenor.IO
{
    using Velvenor.IO.VirtualHardDiskWinApi;
    using Microsoft.Win32.SafeHandles;
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Security;
    using System.Security.Permissions;
    using System.Text;

    public class VirtualHardDisk
    {
        /// <summary>
        /// Cached attach state, set from the native query in Init and not tracked live between
        /// calls.
        /// </summary>
        private bool isAttached;

        private String filePath;

        /// <summary>
        /// Device path of the mounted disk as returned by GetVirtualDiskPhysicalPath; null while
        /// not attached.
        /// </summary>
        private String physicalDrivePath;

        public VirtualHardDisk(String filePath)
        {
            this.filePath = filePath;
            this.isAttached = false;
            this.physicalDrivePath = null;

            // Init opens the image file, so constructing over a path that cannot be opened throws
            // Win32Exception from Open rather than yielding a detached object.
            this.Init();
        }

        public bool IsAttached
        {
            get { return this.isAttached; }
        }

        public String FilePath
        {
            get { return this.filePath; }
        }

        public String PhysicalDrivePath
        {
            get { return this.physicalDrivePath; }
        }

        /// <summary>
        /// Derived from the trailing digits of PhysicalDrivePath; -1 when not attached or when
        /// those digits cannot be parsed.
        /// </summary>
        public int DiskNumber
        {
            get
            {
                int diskNumber;

                if (!String.IsNullOrEmpty(this.physicalDrivePath))
                {
                    try
                    {
                        // Walks back from the end while characters are digits, so for a path
                        // ending in 12, start lands on the 1 and Substring yields 12. With no
                        // trailing digits Substring returns an empty string, int.Parse throws, and
                        // the catch gives -1; a number too large for int also ends there.
                        int start = this.physicalDrivePath.Length;
                        while (start > 0 && Char.IsDigit(this.physicalDrivePath[start - 1]))
                        {
                            start--;
                        }

                        diskNumber = int.Parse(this.physicalDrivePath.Substring(start));
                    }
                    catch
                    {
                        diskNumber = -1;
                    }
                }
                else
                {
                    return -1;
                }

                return diskNumber;
            }
        }

        /// <summary>
        /// Mounts with a permanent lifetime, so the disk stays attached after the handle is closed
        /// below, until Detach is called. readyOnly selects both the read-only attach flag and the
        /// matching access mask, and noDriveLetter defaults to true so no drive letter is assigned.
        /// The 0 or 1 passed to Open as providerSpecificFlags becomes its depth, which is RWDepth
        /// for .vhd files and has no effect for .vhdx.
        /// </summary>
        public void Attach(bool readyOnly = false, bool noDriveLetter = true)
        {
            // Prepare Flags
            AttachVirtualDiskFlag attachFlags = AttachVirtualDiskFlag.PermanentLifetime;
            if (readyOnly)
                attachFlags = attachFlags | AttachVirtualDiskFlag.ReadOnly;
            if (noDriveLetter)
                attachFlags = attachFlags | AttachVirtualDiskFlag.NoDriveLetter;

            // Prepare Parameters
            AttachVirtualDiskParameters attachParameters = new AttachVirtualDiskParameters();
            // Version 1 attach parameters carry only a reserved field, left at zero.
            attachParameters.Version = AttachVirtualDiskVersion.Version1;
            attachParameters.Union = new AttachVirtualDiskParametersUnion();
            attachParameters.Union.Version1 = new AttachVirtualDiskParametersVersion1();

            // Prepare mask
            VirtualDiskAccessMask accessMask = readyOnly ? VirtualDiskAccessMask.AttachReadOnly : VirtualDiskAccessMask.MetaOperations | VirtualDiskAccessMask.AttachReadWrite;

            // Prepare providerFlags
            uint providerSpecificFlags = (uint)(readyOnly ? 0 : 1);

            // Open Virtual Disk
            SafeFileHandle handle = this.Open(this.filePath, accessMask, providerSpecificFlags);

            // The handle is closed right after this call whatever the result, so a failure does
            // not leak it before the exception is thrown. No security descriptor is passed, so the
            // mounted disk takes the security descriptor of the image file.
            uint result = NativeMethods.AttachVirtualDisk(handle, IntPtr.Zero, attachFlags, 0, ref attachParameters, IntPtr.Zero);

            // Release resource
            handle.Close();

            // A failed attach throws before Init runs, so the cached state stays as it was.
            if (result != ErrorCode.Success)
            {
                throw new Win32Exception((int)result);
            }

            // Refreshes IsAttached and PhysicalDrivePath from the now-mounted device.
            this.Init();
        }

        /// <summary>
        /// Opens with only the Detach access right; as in Attach, the handle is closed before the
        /// result is checked.
        /// </summary>
        public void Detach()
        {
            // Open Virtual Disk
            SafeFileHandle handle = this.Open(this.filePath, VirtualDiskAccessMask.Detach);

            uint result = NativeMethods.DetachVirtualDisk(handle, DetachVirtualDiskFlag.None, 0);

            // Release resource
            handle.Close();

            if (result != ErrorCode.Success)
            {
                throw new Win32Exception((int)result);
            }

            // Re-queries state; when the native query reports the device unavailable, IsAttached
            // becomes false and PhysicalDrivePath null.
            this.Init();
        }

        /// <summary>
        /// Creates a dynamic VHD/VHDX file at the specified location.
        /// </summary>
        /// <param name="filePath">Path to the file to be created.</param>
        /// <param name="maximumSizeInGigaBytes">Sets the maximum size in gigabytes.</param>
        public static VirtualHardDisk CreateDynamic(String filePath, int maximumSizeInGigaBytes)
        {
            // Casting to UInt64 before multiplying avoids Int32 overflow: 10 becomes 10 *
            // 1073741824 = 10737418240 bytes. Zero gives zero, which Create rejects as an invalid
            // size.
            UInt64 maximumSizeInBytes = (UInt64)(maximumSizeInGigaBytes) * 1024 * 1024 * 1024;

            var virtualHardDisk = VirtualHardDisk.Create(filePath, maximumSizeInBytes, VirtualHardDiskType.Dynamic);

            return virtualHardDisk;
        }

        /// <summary>
        /// Creates a differencing VHD/VHDX file at the specified location.
        /// </summary>
        /// <param name="filePath">Path to the file to be created.</param>
        /// <param name="parentFilePath">Path to the VHD/VHDX file to be used at the parent.</param>
        public static VirtualHardDisk CreateDifferencing(String filePath, String parentFilePath)
        {
            // Size is passed as 0 because the differencing validation rejects any other value; the
            // size is inherited from the parent.
            var virtualHardDisk = VirtualHardDisk.Create(filePath, 0, VirtualHardDiskType.Differencing, parentFilePath);

            return virtualHardDisk;
        }

        /// <summary>
        /// Creates a VHD/VHDX file.
        /// Supports the file extensions .vhd and .vhdx.
        /// </summary>
        private static VirtualHardDisk Create(String filePath, UInt64 maximumSizeInBytes, VirtualHardDiskType virtualDiskType, String parentFilePath = null)
        {
            VirtualHardDiskFormat virtualDiskFormat = VirtualHardDiskFormat.Vhd;

            // The format comes from the extension alone, compared case-insensitively, so .VHDX
            // counts as .vhdx; any other extension, including none, throws.
            if (Path.GetExtension(filePath).Equals(VirtualHardDiskFileExtension.VhdFileExtension, StringComparison.InvariantCultureIgnoreCase))
            {
                virtualDiskFormat = VirtualHardDiskFormat.Vhd;
            }
            else if (Path.GetExtension(filePath).Equals(VirtualHardDiskFileExtension.VhdxFileExtension, StringComparison.InvariantCultureIgnoreCase))
            {
                virtualDiskFormat = VirtualHardDiskFormat.Vhdx;
            }
            else
            {
                throw new ArgumentException("Invalid file extension.");
            }

            return VirtualHardDisk.Create(filePath, maximumSizeInBytes, virtualDiskFormat, virtualDiskType, parentFilePath);
        }



        /// <summary>
        /// Creates a VHD/VHDX file.
        /// </summary>
        private static VirtualHardDisk Create(String filePath, UInt64 maximumSizeInBytes, VirtualHardDiskFormat virtualDiskFormat, VirtualHardDiskType virtualDiskType, String parentFilePath = null)
        {
            #region Validation

            // Validation runs before any native call, so bad arguments throw ArgumentException
            // without touching the file system.
            if (virtualDiskType != VirtualHardDiskType.Differencing && virtualDiskType != VirtualHardDiskType.Dynamic && virtualDiskType != VirtualHardDiskType.Fixed)
            {
                throw new ArgumentException("Invalid virtual disk type.");
            }

            if (virtualDiskType == VirtualHardDiskType.Differencing && String.IsNullOrEmpty(parentFilePath))
            {
                throw new ArgumentException("Virtual disk type differencing requires a valid parentPath.");
            }

            if (virtualDiskType == VirtualHardDiskType.Differencing && (maximumSizeInBytes != 0))
            {
                throw new ArgumentException("Virtual disk type differencing does not allow to set a maximum size since this setting is inherit from the parent disk.");
            }

            // Non-differencing disks need a nonzero size that is a multiple of 512: 1073741824
            // passes, while 1000 fails because 1000 % 512 = 488.
            if ((virtualDiskType != VirtualHardDiskType.Differencing) && ((maximumSizeInBytes == 0) || (maximumSizeInBytes % 512 != 0)))
            {
                throw new ArgumentException("Invalid maximum size. The size must be a multiple of 512.");
            }

            if ((virtualDiskFormat != VirtualHardDiskFormat.Vhd) && (virtualDiskFormat != VirtualHardDiskFormat.Vhdx))
            {
                throw new ArgumentException("Invalid virtual disk format.");
            }

            if ((Path.GetExtension(filePath).Equals(VirtualHardDiskFileExtension.VhdFileExtension, StringComparison.InvariantCultureIgnoreCase) && virtualDiskFormat != VirtualHardDiskFormat.Vhd) ||
                (Path.GetExtension(filePath).Equals(VirtualHardDiskFileExtension.VhdxFileExtension, StringComparison.InvariantCultureIgnoreCase) && virtualDiskFormat != VirtualHardDiskFormat.Vhdx))
            {
                throw new ArgumentException("The file extension of argument filePath does not match the chosen virtual disk format.");
            }

            // A differencing disk must share its parent's extension, so a .vhdx child cannot be
            // created over a .vhd parent.
            if (virtualDiskType == VirtualHardDiskType.Differencing && !Path.GetExtension(filePath).Equals(Path.GetExtension(parentFilePath), StringComparison.InvariantCultureIgnoreCase))
            {
                throw new ArgumentException("The file extension of arguments filePath and parentFilePath do not match.");
            }

            #endregion

            // Prepare Parameters
            CreateVirtualDiskParameters createParameters = new CreateVirtualDiskParameters();
            VirtualStorageType virtualStorageType = new VirtualStorageType();
            VirtualDiskAccessMask accessMask = VirtualDiskAccessMask.None;

            // The create parameters are depended on the virtual disk format.
            switch(virtualDiskFormat)
            {
                // Version 1 parameters with a block size of 0 let the provider pick its default
                // block size; the logical sector size is fixed at 512 bytes.
                case VirtualHardDiskFormat.Vhd:
                    CreateVirtualDiskParametersVersion1 parameter_vhd = new CreateVirtualDiskParametersVersion1();
                    parameter_vhd.UniqueId = Guid.Empty;
                    parameter_vhd.MaximumSize = maximumSizeInBytes;
                    parameter_vhd.BlockSizeInBytes = DiskBlockSize.Default;
                    parameter_vhd.SectorSizeInBytes = DiskSectorSize.Size512B;
                    parameter_vhd.ParentPath = parentFilePath;
                    parameter_vhd.SourcePath = null;

                    createParameters.Version = CreateVirtualDiskVersion.Version1;
                    createParameters.Union = new CreateVirtualDiskParametersUnion() { Version1 = parameter_vhd };

                    virtualStorageType.DeviceId = VirtualStorageDeviceType.VHD;
                    virtualStorageType.VendorId = VirtualHardDiskVendor.Microsoft;

                    // The .vhd path requests every access right on the handle returned by the
                    // create call.
                    accessMask = VirtualDiskAccessMask.All;
                    break;

                // For .vhdx, version 2 parameters are paired with an empty access mask; the parent
                // and source storage types stay zeroed, as do PhysicalSectorSizeInBytes and
                // ResiliencyGuid.
                case VirtualHardDiskFormat.Vhdx:
                    CreateVirtualDiskParametersVersion2 parameter_vhdx = new CreateVirtualDiskParametersVersion2();
                    parameter_vhdx.UniqueId = Guid.Empty;
                    parameter_vhdx.MaximumSize = maximumSizeInBytes;
                    parameter_vhdx.BlockSizeInBytes = DiskBlockSize.Default;
                    parameter_vhdx.SectorSizeInBytes = DiskSectorSize.Size512B;
                    parameter_vhdx.OpenFlags = OpenVirtualDiskFlag.None;
                    parameter_vhdx.ParentPath = parentFilePath;
                    parameter_vhdx.ParentVirtualStorageType = new VirtualStorageType();
                    // For the version 2 parameters the parent path is passed as ParentPath, and
                    // SourcePath stays null.
                    parameter_vhdx.SourcePath = null;
                    parameter_vhdx.SourceVirtualStorageType = new VirtualStorageType();

                    createParameters.Version = CreateVirtualDiskVersion.Version2;
                    createParameters.Union = new CreateVirtualDiskParametersUnion() { Version2 = parameter_vhdx };

                    virtualStorageType.DeviceId = VirtualStorageDeviceType.VHDX;
                    virtualStorageType.VendorId = VirtualHardDiskVendor.Microsoft;

                    accessMask = VirtualDiskAccessMask.None;
                    break;
            }

            // Create and initialize security descriptor with NULL DACL query/set.
            SecurityDescriptor securityDescriptor;

            // Revision 1 initializes a descriptor with no owner, group, SACL or DACL; if that
            // fails, SecurityException is thrown before any file is created.
            if (!NativeMethods.InitializeSecurityDescriptor(out securityDescriptor, 1))
            {
                throw new SecurityException("Unable to initialize the security descriptor for the virtual disk.");
            }

            // Set Flags
            CreateVirtualDiskFlag createFlags = CreateVirtualDiskFlag.None;

            // Only Fixed requests full physical allocation up front; Dynamic and Differencing
            // files grow as data is written.
            if (virtualDiskType == VirtualHardDiskType.Fixed)
            {
                createFlags = CreateVirtualDiskFlag.FullPhysicalAllocation;
            }

            // Create calls
            SafeFileHandle handle;
            // overlapped is IntPtr.Zero, so the call runs synchronously; the handle it returns is
            // closed right away because the new object opens its own handles later.
            uint result = NativeMethods.CreateVirtualDisk(
                            ref virtualStorageType,
                            filePath,
                            accessMask,
                            ref securityDescriptor,
                            createFlags,
                            0,
                            ref createParameters,
                            IntPtr.Zero,
                            out handle);

            // Release resource
            handle.Close();

            switch (result)
            {
                case ErrorCode.Success:
                case 997: // ERROR_IO_PENDING: when in ASYNC-Mode -> Operation will be completed later
                    // The new instance's constructor runs Init, which opens the file again and
                    // records whether it is attached.
                    return new VirtualHardDisk(filePath);
                default:
                    throw new Win32Exception((int)result);
            }
        }

        /// <summary>
        /// Queries the device path of the image: success marks the disk attached and stores the
        /// path, ResourceNotAvailable marks it detached, and any other result throws.
        /// </summary>
        private void Init()
        {
            // Open Virtual Disk
            SafeFileHandle handle = this.Open(this.filePath, VirtualDiskAccessMask.GetInfo);

            // Prepare
            StringBuilder physicalDrivePath = new StringBuilder(50);
            // The builder's capacity of 50 is passed as the buffer size; on return the API writes
            // the size it needs into sizeInBytes.
            int sizeInBytes = physicalDrivePath.Capacity;

            // Call to get the physical disk path which is needed to start to copy the disk
            uint result = NativeMethods.GetVirtualDiskPhysicalPath(handle, ref sizeInBytes, physicalDrivePath);

            // Retries once with the reported size; whatever that retry returns goes on to the
            // checks below.
            if (result == ErrorCode.InsufficientBuffer) // Buffer too small -> retry with the required size
            {
                physicalDrivePath = new StringBuilder(sizeInBytes);
                result = NativeMethods.GetVirtualDiskPhysicalPath(handle, ref sizeInBytes, physicalDrivePath);
            }

            // Release resource
            handle.Close();

            // The handle is already closed here, so the throw below leaves nothing open.
            if (result == ErrorCode.ResourceNotAvailable)
            {
                this.isAttached = false;
                this.physicalDrivePath = null;
                return;
            }
            else if (result != ErrorCode.Success)
            {
                throw new Win32Exception((int)result);
            }

            this.isAttached = true;
            this.physicalDrivePath = physicalDrivePath.ToString();
            return;
        }

        /// <summary>
        /// Returns an open handle that the caller must Close. The extension picks the device type
        /// and parameter version, and depth reaches only the .vhd branch, as RWDepth. Other
        /// extensions leave both at their zero defaults and the outcome rests with the native call;
        /// any non-success result throws.
        /// </summary>
        private SafeFileHandle Open(String filePath, VirtualDiskAccessMask accessMask = VirtualDiskAccessMask.None, UInt32 depth = 0)
        {
            VirtualStorageType virtualStorageType = new VirtualStorageType();
            virtualStorageType.VendorId = VirtualHardDiskVendor.Microsoft;

            OpenVirtualDiskParameters parameters = new OpenVirtualDiskParameters();
            parameters.Union = new OpenVirtualDiskParametersUnion();

            if (Path.GetExtension(filePath).Equals(VirtualHardDiskFileExtension.VhdFileExtension, StringComparison.InvariantCultureIgnoreCase))
            {
                virtualStorageType.DeviceId = VirtualStorageDeviceType.VHD;
                parameters.Version = OpenVirtualDiskVersion.Version1;
                parameters.Union.Version1 = new OpenVirtualDiskParametersVersion1();
                parameters.Union.Version1.RWDepth = depth;
            }
            else if (Path.GetExtension(filePath).Equals(VirtualHardDiskFileExtension.VhdxFileExtension, StringComparison.InvariantCultureIgnoreCase))
            {
                virtualStorageType.DeviceId = VirtualStorageDeviceType.VHDX;
                // The caller's access mask is replaced by None here, so for .vhdx files Attach,
                // Detach and Init all open with the same empty mask and version 2 parameters.
                accessMask = VirtualDiskAccessMask.None;
                parameters.Version = OpenVirtualDiskVersion.Version2;
                parameters.Union.Version2 = new OpenVirtualDiskParametersVersion2();
                parameters.Union.Version2.GetInfoOnly = false;
                parameters.Union.Version2.ReadOnly = false;
            }

            SafeFileHandle handle;
            // OpenVirtualDiskFlag.None does not set NoParents, so opening a differencing disk also
            // opens its parent chain.
            uint result = NativeMethods.OpenVirtualDisk(ref virtualStorageType, filePath, accessMask, OpenVirtualDiskFlag.None, ref parameters, out handle);

            if (result != ErrorCode.Success)
            {
                throw new Win32Exception((int)result);
            }

            return handle;
        }
    }
}
