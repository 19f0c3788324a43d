/*
 * Serializable task kinds covering disk preparation, package download, boot files, binaries, OSD
 * sequence setup and cleanup, data partitions, recovery, temporary boot and user logon. Values are
 * numbered by position from zero, so inserting a member shifts every later value.
 */
using System;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    [Serializable]
    public enum TaskType
    {
        PrepareDisk = 0,
        DownloadPackages,
        PrepareBootFiles,
        CopyBinaries,
        PrepareOsdSequence,
        SetupOsdSequence,
        RunDeploymentAction,
        CompleteSetupOsdSequence,
        FinalizeOsdSequence,
        CreateFinalBootManagerConfig,
        RecoverSequence,
        CreateDataPartition,
        CleanupDataPartition,
        CleanupOsdSequence,
        SetTemporaryBootSequence,
        PrepareUserLogon,
        FinalizeUserLogon,
        ConfigureUserAutoLogon        
    }
}
