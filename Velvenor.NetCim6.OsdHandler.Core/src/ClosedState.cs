using System.Reflection;
using log4net;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// Terminal state holding the final error and the shutdown request for the caller to read.
    /// </summary>
    public class ClosedState : AbstractState
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ClosedState(Error error, bool shutdown)
            : base(State.Closed)
        {
            Error = error;
            Shutdown = shutdown;
        }

        public Error Error { get; private set; }

        public bool Shutdown { get; private set; }

        /// <summary>
        /// Returns null because the machine ends here.
        /// </summary>
        protected override AbstractState DoNext(IHandlerEnvironment environment)
        {
            return null;
        }
    }
}
