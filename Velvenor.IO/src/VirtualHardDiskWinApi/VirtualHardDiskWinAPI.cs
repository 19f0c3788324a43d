namespace Velvenor.IO.VirtualHardDiskWinApi
{
    using Microsoft.Win32.SafeHandles;
    using System;
    using System.Runtime.InteropServices;

    #region Definitions - Enums

    /* Device Type and Vendor Type */
    /// <summary>
    /// Device type id.
    /// </summary>
    internal enum VirtualStorageDeviceType : uint
    {
        /// <summary>
        /// Unknown virtual storage device type.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// ISO virtual storage device type.
        /// </summary>
        ISO = 1,
        /// <summary>
        /// VHD virtual storage device type.
        /// </summary>
        VHD = 2,
        /// <summary>
        /// VHDX virtual storage device type.
        /// </summary>
        VHDX = 3
    }

    /// <summary>
    /// VHD versions.
    /// </summary>
    internal enum CreateVirtualDiskVersion : int
    {
        /// <summary>
        /// Picks which member of the create parameters union the native call reads: 1 for VHD, 2
        /// for VHDX.
        /// </summary>
        VersionUnspecified = 0,
        Version1 = 1,
        Version2 = 2
    }

    /// <summary>
    /// Options for creating a virtual disk.
    /// </summary>
    [Flags]
    internal enum CreateVirtualDiskFlag : int
    {
        /// <summary>
        /// Indicates normal execution with default options.
        /// </summary>
        None = 0x00000000,

        /// <summary>
        /// Pre-allocates all physical space necessary for the size of the virtual disk.
        /// </summary>
        FullPhysicalAllocation = 0x00000001,

        /// <summary>
        /// Always ignored.
        /// </summary>
        PreventWritesToSourceDisk = 0x00000002,

        /// <summary>
        /// Do not copy the parent locator to the target of the snapshot operation.
        /// </summary>
        DoNotCopyMetadataFromParent = 0x00000004
    }

    /// <summary>
    /// VHD versions.
    /// </summary>
    internal enum OpenVirtualDiskVersion : int
    {
        /// <summary>
        /// Picks which member of the open parameters union the native call reads: 1 carries RWDepth
        /// and 2 carries the Boolean options.
        /// </summary>
        VersionUnspecified = 0x0,
        Version1 = 0x00000001,
        Version2 = 0x00000002
    }

    /// <summary>
    /// Options for opening a virtual disk.
    /// </summary>
    [Flags]
    internal enum OpenVirtualDiskFlag : int
    {
        /// <summary>
        /// Indicates normal execution with default options.
        /// </summary>
        None = 0x00000000,

        /// <summary>
        /// Open the virtual disk without opening any differencing-chain parents.
        /// </summary>
        NoParents = 0x1,

        /// <summary>
        /// Open the virtual disk as a blank file.
        /// </summary>
        BlankFile = 0x2,

        /// <summary>
        /// Open the virtual disk as a boot drive.
        /// </summary>
        BootDrive = 0x4,

        /// <summary>
        /// Cache metadata for all differencing disks in chain.
        /// </summary>
        CachedIO = 0x8,

        /// <summary>
        /// Highest open flag declared here; the flags are combined bitwise and are not used by the
        /// wrapper.
        /// </summary>
        CustomDifferencingChain = 0x10
    }

    /// <summary>
    /// Access rights for a virtual disk.
    /// </summary>
    [Flags]
    internal enum VirtualDiskAccessMask : int
    {
        /// <summary>
        /// No access rights are requested; version 2 open and create parameters are used with this
        /// value.
        /// </summary>
        None = 0x00000000,

        /// <summary>
        /// Grants the caller read-only access to the virtual disk, as well as the right to attach and detach the virtual disk using the AttachVirtualDisk and DetachVirtualDisk functions.
        /// </summary>
        AttachReadOnly = 0x00010000,

        /// <summary>
        /// Grants the caller read and write access to the virtual disk, as well as the right to attach and detach the virtual disk using the AttachVirtualDisk and DetachVirtualDisk functions.
        /// </summary>
        AttachReadWrite = 0x00020000,

        /// <summary>
        /// Grants the caller the ability to detach a virtual disk using the DetachVirtualDisk function and the right to query information about the virtual disk.
        /// </summary>
        Detach = 0x00040000,

        /// <summary>
        /// Grants the caller the ability to query information about the virtual disk.
        /// </summary>
        GetInfo = 0x00080000,

        /// <summary>
        /// Used internally.
        /// </summary>
        Create = 0x00100000,

        /// <summary>
        /// Used internally.
        /// </summary>
        MetaOperations = 0x00200000,

        /// <summary>
        /// Allows read access to the virtual disk. This grants the caller access to the disk and the right to query information about the virtual disk and to use the virtual hard disk application programming interface (API) file functions to read data from the virtual disk.
        /// </summary>
        Read = 0xD0000,

        /// <summary>
        /// Allows all access to the vitualdisk.
        /// </summary>
        All = 0x3F0000,

        /// <summary>
        /// Allows write access to the virtual disk. This grants the caller access to the disk and the right to modify the virtual disk and to use the virtual hard disk API file functions to write data to the virtual disk.
        /// </summary>
        Writable = 0x320000
    }

    /// <summary>
    /// Flags for attaching are combined bitwise; Attach always sets PermanentLifetime and adds
    /// ReadOnly or NoDriveLetter as asked.
    /// </summary>
    [Flags]
    internal enum AttachVirtualDiskFlag : int
    {
        /// <summary>
        /// Indicates normal execution with default options.
        /// </summary>
        None = 0x00000000,

        /// <summary>
        /// Will attach a VHD in a read-only mode. This disables all write operations on the VHD, including those made by the layers above the Virtual Disk device (such as NTFS).
        /// </summary>
        ReadOnly = 0x00000001,

        /// <summary>
        /// If this flag is specified, the caller is indicating that the disk should not be assigned a drive letter and no volume GUID path is created.
        /// </summary>
        NoDriveLetter = 0x00000002,

        /// <summary>
        /// Keeps the disk mounted after its handle is closed, until it is detached explicitly.
        /// </summary>
        PermanentLifetime = 0x00000004,

        NoLocalHost = 0x00000008
    }

    [Flags]
    internal enum DetachVirtualDiskFlag : int
    {
        /// <summary>
        /// The only detach option; it requests a plain detach.
        /// </summary>
        None = 0
    }

    internal enum AttachVirtualDiskVersion : int
    {
        /// <summary>
        /// Version 1 is the only attach parameter layout declared.
        /// </summary>
        VersionUnspecified = 0x0,

        Version1 = 0x00000001
    }

    #endregion

    #region Definitions - Structs

    /// <summary>
    /// Contains information identifying the virtual storage device type and virtual storage vendor.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct VirtualStorageType
    {
        /// <summary>
        /// The device ID of the virtual storage device type.
        /// </summary>
        public VirtualStorageDeviceType DeviceId;

        /// <summary>
        /// The vendor or storage provider ID.
        /// </summary>
        public Guid VendorId;
    }

    /// <summary>
    /// Contains the parameters for setting a new version 1 virtual disk.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct CreateVirtualDiskParametersVersion1
    {
        /// <summary>
        /// The unique identifier for the virtual storage device. You can choose to have the CreateVirtualDisk function create a unique identifier or you can specify a custom identifier.
        /// </summary>
        public Guid UniqueId;

        /// <summary>
        /// The minmum size, in bytes, of the virtual storage device. The file specified by the Path parameter to the function is truncated to this size. If the file is smaller than this value, it is padded with zeros to this length. If this value is zero, the size of the backing store is the size of the provider file up to the INT64_MAX limit.
        /// </summary>
        public UInt64 MaximumSize;

        /// <summary>
        /// The size of each block in the virtual disk. Larger block sizes allow for faster I/O performance of the disk, but are more inefficient for space.
        /// </summary>
        public UInt32 BlockSizeInBytes;

        /// <summary>
        /// The size in bytes that the disk allocates for storing information about the disk. The minimum value is 512.
        /// </summary>
        public UInt32 SectorSizeInBytes;

        /// <summary>
        /// The path to the parent file for an existing virtual disk and can be NULL. If SourcePath is NULL or not supplied, ParentPath identifies the parent file. Otherwise, ParentPath is ignored when an already existing virtual disk is created.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public String ParentPath;

        /// <summary>
        /// The optional path to a source file. If this member is specified, the file is copied to create the new virtual disk.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public String SourcePath;
    }

    /// <summary>
    /// Contains the parameters for setting a new version 2 virtual disk.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct CreateVirtualDiskParametersVersion2
    {
        /// <summary>
        /// The unique identifier for the virtual storage device. You can choose to have the CreateVirtualDisk function create a unique identifier or you can specify a custom identifier.
        /// </summary>
        public Guid UniqueId;

        /// <summary>
        /// The minmum size, in bytes, of the virtual storage device. The file specified by the Path parameter to the function is truncated to this size. If the file is smaller than this value, it is padded with zeros to this length. If this value is zero, the size of the backing store is the size of the provider file up to the INT64_MAX limit.
        /// </summary>
        public UInt64 MaximumSize;

        /// <summary>
        /// The size of each block in the virtual disk. Larger block sizes allow for faster I/O performance of the disk, but are more inefficient for space.
        /// </summary>
        public UInt32 BlockSizeInBytes;

        /// <summary>
        /// The size in bytes that the disk allocates for storing information about the disk. The minimum value is 512.
        /// </summary>
        public UInt32 SectorSizeInBytes;

        /// <summary>
        /// The physical sector size in bytes of the virtual disk.
        /// </summary>
        public UInt32 PhysicalSectorSizeInBytes;

        /// <summary>
        /// The path to the differencing disk's parent file. The caller should specify a distinct virtual storage type for the ParentPath. If specified, the CreateVirtualDisk function will copy the Version 2 parent locator of the new differencing disk to the parent path indicated in SourcePath or ParentPath parameter.
        /// 
        /// ParentPath is ignored when syntehtic headers are used in the original file -- that is, when ParentPath is nonNULL. ParentPath is also ignored when an already existing virtual disk is created.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public String ParentPath;

        /// <summary>
        /// The optional path to a source file. If this member is specified, the file is copied to create the new virtual disk.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public String SourcePath;

        /// <summary>
        /// Flags that control the behavior of the call, including whether to allow opening parent disks that are missing or contain differencing chain inconsistencies, detecting chain inconsistencies, and returning only meta operations.
        /// </summary>
        public OpenVirtualDiskFlag OpenFlags;

        /// <summary>
        /// Specifies the virtual storage type of the parent virtual hard disk.
        /// </summary>
        public VirtualStorageType ParentVirtualStorageType;

        /// <summary>
        /// Specifies the virtual storage type of the source virtual hard disk.
        /// </summary>
        public VirtualStorageType SourceVirtualStorageType;

        /// <summary>
        /// The resiliency identifier of the virtual disk.
        /// </summary>
        public Guid ResiliencyGuid;
    }

    /// <summary>
    /// Specifies to create version 1 of a virtual hard disk (VHD).
    /// </summary>
    [StructLayout(LayoutKind.Explicit, CharSet = CharSet.Unicode)]
    internal struct CreateVirtualDiskParametersUnion
    {
        /// <summary>
        /// Contains the parameters for setting a new version 1 virtual disk.
        /// </summary>
        [FieldOffset(0)]
        public CreateVirtualDiskParametersVersion1 Version1;

        /// <summary>
        /// Contains the parameters for setting a new version 2 virtual disk.
        /// </summary>
        [FieldOffset(0)]
        public CreateVirtualDiskParametersVersion2 Version2;
    }

    /// <summary>
    /// Contains the operation parameters of the corresponding operation.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct CreateVirtualDiskParameters
    {
        /// <summary>
        /// Specifies a virtual disk version of the structure.
        /// </summary>
        public CreateVirtualDiskVersion Version;

        /// <summary>
        /// A union containing the parameters for virtual storage disk creation.
        /// </summary>
        public CreateVirtualDiskParametersUnion Union;
    }

    /// <summary>
    /// Open parameters for VHD files; RWDepth sets how many layers of the differencing chain are
    /// opened for writing.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct OpenVirtualDiskParametersVersion1
    {
        /// <summary>
        /// Set from Open's depth argument, which is 1 for read-write attach and 0 elsewhere.
        /// </summary>
        public UInt32 RWDepth;
    }

    /// <summary>
    /// Open parameters for VHDX files; the two Booleans are marshalled as 4-byte Win32 BOOL values.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct OpenVirtualDiskParametersVersion2
    {
        [MarshalAs(UnmanagedType.Bool)]
        public Boolean GetInfoOnly;

        [MarshalAs(UnmanagedType.Bool)]
        public Boolean ReadOnly;

        /// <summary>
        /// Left as Guid.Empty because it is never set.
        /// </summary>
        public Guid ResiliencyGuid;
    }

    /// <summary>
    /// Both members start at offset 0, so only the one chosen by Version has meaning.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, CharSet = CharSet.Unicode)]
    internal struct OpenVirtualDiskParametersUnion
    {
        [FieldOffset(0)]
        public OpenVirtualDiskParametersVersion1 Version1;

        [FieldOffset(0)]
        public OpenVirtualDiskParametersVersion2 Version2;
    }

    /// <summary>
    /// The Version field tells the native code which union member is filled.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct OpenVirtualDiskParameters
    {
        public OpenVirtualDiskVersion Version;

        public OpenVirtualDiskParametersUnion Union;
    }

    /// <summary>
    /// Holds only a reserved field that must stay zero.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct AttachVirtualDiskParametersVersion1
    {
        public Int32 Reserved;
    }

    /// <summary>
    /// Explicit layout mirrors the native union even though it has a single member.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, CharSet = CharSet.Unicode)]
    internal struct AttachVirtualDiskParametersUnion
    {
        [FieldOffset(0)]
        public AttachVirtualDiskParametersVersion1 Version1;
    }

    /// <summary>
    /// Version must be Version1 so that the native code reads the union correctly.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct AttachVirtualDiskParameters
    {
        public AttachVirtualDiskVersion Version;

        public AttachVirtualDiskParametersUnion Union;
    }

    #endregion

    /// <summary>
    /// The Win32 SECURITY_DESCRIPTOR in absolute form; InitializeSecurityDescriptor fills it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct SecurityDescriptor
    {
        public byte Revision;
        public byte Sbz1;
        public UInt16 Control;
        public IntPtr Owner;
        public IntPtr Group;
        public IntPtr Sacl;
        public IntPtr Dacl;
    }
}
