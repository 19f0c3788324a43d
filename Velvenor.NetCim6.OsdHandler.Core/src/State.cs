/*
 * The handler's states, listed from initialization through job retrieval, task sequence creation,
 * running, completion and reboot, host registration, recovery and temporary boot, to Closing and
 * Closed.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
    public enum State
	{
        Initialize,
        GetFullDeploymentJob,
        RestoreData,
        GetJob,
        CreateTaskSequence,
        RunTaskSequence,
        CompleteTaskSequence,
        RebootTaskSequence,
        RegisterHost,
        RecoverSequence,
        ShowRecoveryMenu,
        SetTemporaryBootSequence,
        Closing,
        Closed
    }
}
