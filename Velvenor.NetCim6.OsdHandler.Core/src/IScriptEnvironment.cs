namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// Every operating system operation of the handler; each one runs its own script.
    /// </summary>
    public interface IScriptEnvironment : IInit, IGetSMBiosGuid, IGetFirmwareType, IGetComputerArchitecture, ILoadVolumeConfiguration,
        IPrepareDisk, ICopyBinaries, ICopyBootMgrFiles, IAttachVirtualOSDiskFile, IDetachVirtualOSDiskFile, ISetSystemStoreLocation,
        IRecreateBcdStore, ICreateBootEntryWinPE, ICreateBootEntryWindows, IConfigureBootMgr, ICleanupOSSetup, IRemoveMountPoint,
        IRemoveOSSetupHook, ISequenceTagging, IRecreateWorkSnapshot, IRemoveSnapshots, IRecreateDataVirtualDisk, IRemoveDataVirtualDisk,
        ISetTemporaryBootSequence, ICheckBootImageStartedLocally, IApplyDrivers, IApplyVirtualOSImage, ICreateVirtualOSImage,
        ICreateCustomizedSnapshot, ICreateNetCimMountPoint, IConfigureOSSetupScripts, IConfigurePagefile, ICopyUnattendFile
    {
    }
}
