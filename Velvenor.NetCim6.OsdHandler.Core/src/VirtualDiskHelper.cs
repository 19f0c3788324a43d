/*
 * Builds and looks up virtual disk file names for a virtual OS package. CreateVirtualDiskFileName
 * validates its arguments and composes the name. GetVirtualDiskPath builds both the .vhd and .vhdx
 * names and returns the first one that exists in the package folder.
 */
using System;
using System.IO;
using Velvenor.IO;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    public class VirtualDiskHelper
    {
        /// <summary>
        /// A .vhd file wins over a .vhdx with the same name; null means neither exists.
        /// </summary>
        public static string GetVirtualDiskPath(IFileSystemHelper fileSystemHelper, string virtualOSPackagePath, int version, int sequenceID, VirtualOSFileType diskType)
        {
            // Check if VHD exists
            string diskPath = Path.Combine(virtualOSPackagePath, CreateVirtualDiskFileName(version, sequenceID, diskType, VirtualHardDiskFormat.Vhd));
            if (fileSystemHelper.FileExists(diskPath))
            {
                return diskPath;
            }
            
            // VHD doesn't exist so check if VHDX exists
            diskPath = Path.Combine(virtualOSPackagePath, CreateVirtualDiskFileName(version, sequenceID, diskType, VirtualHardDiskFormat.Vhdx));
            if (fileSystemHelper.FileExists(diskPath))
            {
                return diskPath;
            }
            
            // Nothing found.
            return null;
        }

        public static string CreateVirtualDiskFileName(int version, int sequenceID, VirtualOSFileType diskType, VirtualHardDiskFormat diskFormat)
        {
            if (diskType == VirtualOSFileType.Data)
            {
                throw new ArgumentException("diskType Data is not supported by this function.");
            }

            // Zero means no sequence, which is only allowed for disk types whose names carry no
            // sequence part.
            if (sequenceID == 0)
            {
                if (diskType == VirtualOSFileType.Customized || diskType == VirtualOSFileType.Work)
                {
                    throw new ArgumentException(String.Format("Parameter sequenceID required for diskType '{0}'.", diskType));
                }
            }

            if (version == 0)
            {
                throw new ArgumentException("Parameter version is required");
            }

            if (diskType == VirtualOSFileType.None || diskType == VirtualOSFileType.Generalized)
            {
                sequenceID = 0;
            }

            // Any format other than Vhd maps to .vhdx.
            string fileExtension = diskFormat == VirtualHardDiskFormat.Vhd ? ".vhd" : ".vhdx";
            string sequenceString = sequenceID != 0 ? String.Format("s{0}_", sequenceID) : String.Empty;
            string diskTypeString = diskType == VirtualOSFileType.None ? String.Empty : diskType.ToString().Substring(0, 1).ToLower();
            // Example: version 3, sequence 12, Customized and Vhdx give s12_003c.vhdx; Generalized
            // version 5 gives 005g.vhd whatever the sequence; None version 7 gives 007.vhd.
            // Versions above 999 print all their digits.
            return String.Format("{0}{1:000}{2}{3}", sequenceString, version, diskTypeString, fileExtension);
        }
    }
}
