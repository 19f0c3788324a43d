namespace Velvenor.NetCim6.OsdHandler.Core
{
    using System;

    using log4net;

    /// <summary>
    /// The abstract task.
    /// </summary>
    [Serializable]
    public abstract class AbstractTask
    {
        #region static fields

        /// <summary>
        /// One logger for the base type, shared by every derived task.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region fields

        /// <summary>
        /// The handler field is not serialized, so a deserialized task has no subscribers until
        /// they are added again.
        /// </summary>
        [NonSerialized]
        private EventHandler<ProgressChangedEventArgs> progressChanged;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="AbstractTask"/> class.
        /// </summary>
        /// <param name="type">
        /// The type.
        /// </param>
        /// <param name="allowedExecContexts">
        /// The allowed exec contexts.
        /// </param>
        protected AbstractTask(TaskType type, ExecContext allowedExecContexts)
        {
            this.Type = type;
            this.AllowedExecContexts = allowedExecContexts;
            // Each instance gets a fresh ID, so two tasks built from the same config still differ
            // by ID.
            this.ID = Guid.NewGuid();
        }

        /// <summary>
        /// Occurs when progress changed.
        /// </summary>
        internal event EventHandler<ProgressChangedEventArgs> ProgressChanged
        {
            add 
            {
                this.progressChanged += value;
            }

            remove 
            {
                this.progressChanged -= value;
            }
        }

        /// <summary>
        /// Gets the type.
        /// </summary>
        public TaskType Type { get; private set; }

        /// <summary>
        /// Gets the allowed exec contexts.
        /// </summary>
        public ExecContext AllowedExecContexts { get; private set; }

        /// <summary>
        /// Gets the id.
        /// </summary>
        public Guid ID { get; private set; }

        /// <summary>
        /// The exec.
        /// </summary>
        /// <param name="environment">
        /// The environment.
        /// </param>
        /// <returns>
        /// The <see cref="TaskResult"/>.
        /// </returns>
        public TaskResult Exec(IHandlerEnvironment environment)
        {
            try
            {
                Log.DebugFormat("Enter Task '{0}'", this.Type);

                // The check runs before DoExec, so a task never touches the disk in a context it
                // does not allow; HasFlag lets one task allow several contexts.
                if (!this.AllowedExecContexts.HasFlag(environment.ExecContext))
                {
                    throw new InvalidOperationException(string.Format("Invalid execution context '{0}'", environment.ExecContext));
                }

                var result = this.DoExec(environment);
                Log.InfoFormat("Task '{0}' completed successfully", this.Type);
                return result;
            }
            catch (Exception ex)
            {
                // Every exception, including the context check, is logged and turned into a failed
                // TaskResult; Exec itself never throws to the caller.
                string message = string.Format("Task '{0}' failed", this.Type);
                Log.Error(message, ex);
                return new TaskResult(ex.Message, false);
            }
        }

        /// <summary>
        /// Raises the <see cref="ProgressChanged"/> event.
        /// </summary>
        /// <param name="args">
        /// The <see cref="ProgressChangedEventArgs"/> instance containing the event data.
        /// </param>
        protected void OnProgressChanged(ProgressChangedEventArgs args)
        {
            // Copying the field to a local before the null check would avoid a race with an
            // unsubscribe on another thread; here the field is read twice.
            if (this.progressChanged != null)
            {
                this.progressChanged(this, args);
            }
        }

        /// <summary>
        /// The do exec.
        /// </summary>
        /// <param name="environment">
        /// The environment.
        /// </param>
        /// <returns>
        /// The <see cref="TaskResult"/>.
        /// </returns>
        protected abstract TaskResult DoExec(IHandlerEnvironment environment);
    }
}
