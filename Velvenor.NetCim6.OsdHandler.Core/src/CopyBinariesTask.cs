/*
 * Runs only in WinPE and asks the script environment to copy binaries into the Bin directory under
 * the NetCim root; the task takes no configuration and its DoExec builds its result with false.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
    using System;

    using Velvenor.NetCim6.Common.HostRuntimeManagement;
    using Velvenor.NetCim6.OsdHandler.BufferedLogging;

    /// <summary>
    /// The copy binaries task.
    /// </summary>
    [Serializable]
    internal class CopyBinariesTask : AbstractTask
    {
        public CopyBinariesTask() : base(TaskType.CopyBinaries, ExecContext.WinPE)
        {
        
        }

        protected override TaskResult DoExec(IHandlerEnvironment environment)
        {
            environment.ScriptEnvironment.CopyBinaries(environment.BinDirectoryPath);
            return new TaskResult(false);
        }
    }
}
