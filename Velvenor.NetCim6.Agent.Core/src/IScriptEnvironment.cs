namespace Velvenor.NetCim6.Agent.Core
{
    /// <summary>
    /// The scripts the agent runs on this host: its SMBIOS GUID, the temporary boot target and the data partition.
    /// </summary>
    public interface IScriptEnvironment : IGetSMBiosGuid, ISetTemporaryBootSequence, IMountDataPartition
    {
    }
}
