/*
 * Contract for writing sequence tags to an OS volume, recording host group, sequence identity and
 * completion, virtual OS details, and an optional data partition drive letter.
 */
using System;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    public interface ISequenceTagging
    {        
        void WriteSequenceTags(string osVolumeRootPath, string hostGroupName, int sequenceID, string sequenceName, bool sequenceCompleted, string virtualOSName, int virtualOSVersion, DateTime virtualOSVersionLastModified, bool virtualOSBoot, char? dataPartitionDriveLetter, string dataDiskDirectoryPath);
    }
}
