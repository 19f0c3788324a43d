/*
 * Carries sequence and host group details, virtual OS details such as version, last-modified time
 * and boot flag, an OS volume path, data disk settings and a script path, all as settable
 * properties on an IEmptyEnvironment object.
 */
using System;
using Velvenor.PowerShell.Execution;
namespace Velvenor.NetCim6.OsdHandler.Core
{
    internal class WriteSequenceTagsEnvironment : IEmptyEnvironment
    {
        public string OSVolumeRootPath { get; set; }

        public string HostGroupName { get; set; }

        public int OsdSequenceID { get; set; }

        public string OsdSequenceName { get; set; }

        public bool SequenceCompleted { get; set; }

        public string VirtualOSName { get; set; }

        public int VirtualOSVersion { get; set; }

        public DateTime VirtualOSVersionLastModified { get; set; }

        public bool VirtualOSBoot { get; set; }

        public char? DataPartitionDriveLetter { get; set; }

        public string DataDiskDirectoryPath { get; set; }

        public string ScriptPath { get; set; }
    }
}
