using Velvenor.PowerShell.Execution;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// Parameters of the operations that had no environment of their own.
    /// </summary>
    internal class InitEnvironment : IEmptyEnvironment
    {
        public ExecContext Context { get; set; }
        public string ScriptPath { get; set; }
    }

    internal class SetTemporaryBootSequenceEnvironment : IEmptyEnvironment
    {
        public string OSName { get; set; }
        public string ScriptPath { get; set; }
    }

    internal class CheckBootImageStartedLocallyEnvironment : IEmptyEnvironment
    {
        public string ScriptPath { get; set; }
    }

    /// <summary>
    /// The work snapshot is a differencing disk of the sequence's customized disk.
    /// </summary>
    internal class RecreateWorkSnapshotEnvironment : IEmptyEnvironment
    {
        public string CustomizedFilePath { get; set; }
        public string WorkFilePath { get; set; }
        public string ScriptPath { get; set; }
    }
}
