namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// Outcome of a task: an error message (null on success) and whether a reboot must follow.
    /// </summary>
    public class TaskResult
    {
        public TaskResult(bool rebootRequired)
            : this(null, rebootRequired)
        {
        }

        public TaskResult(string errorMessage, bool rebootRequired)
        {
            ErrorMessage = errorMessage;
            RebootRequired = rebootRequired;
        }

        public string ErrorMessage { get; private set; }

        public bool RebootRequired { get; private set; }
    }
}
