using System;
using System.Reflection;
using Velvenor.NetCim6.OsdHandler.Core;
using log4net;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// Base of every handler state; each state returns the state to run after it.
    /// </summary>
    public abstract class AbstractState
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public State State { get; private set; }

        protected abstract AbstractState DoNext(IHandlerEnvironment environment);

        protected AbstractState(State state)
        {
            State = state;
        }

        /// <summary>
        /// Never throws: any exception from DoNext is logged and turned into null, which the caller
        /// must treat like a terminal result.
        /// </summary>
        public AbstractState Next(IHandlerEnvironment environment)
        {
            try
            {
                return DoNext(environment);
            }
            catch (Exception exception)
            {
                Log.Error("Unexpected error while running state", exception);
                return null;
            }
        }
    }
}
