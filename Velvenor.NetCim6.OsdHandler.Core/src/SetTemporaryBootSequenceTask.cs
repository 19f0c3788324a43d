namespace Velvenor.NetCim6.OsdHandler.Core
{
    using System;

    /// <summary>
    /// Makes the named boot entry the one started at the next boot only.
    /// </summary>
    [Serializable]
    public class SetTemporaryBootSequenceTask : AbstractTask
    {
        private readonly string sequenceName;

        public SetTemporaryBootSequenceTask(string sequenceName)
            : base(TaskType.SetTemporaryBootSequence, ExecContext.WinPE)
        {
            if (string.IsNullOrEmpty(sequenceName))
            {
                throw new ArgumentNullException("sequenceName");
            }

            this.sequenceName = sequenceName;
        }

        protected override TaskResult DoExec(IHandlerEnvironment environment)
        {
            environment.ScriptEnvironment.SetTemporaryBootSequence(this.sequenceName);
            return new TaskResult(false);
        }
    }
}
