using System;
using System.Reflection;
using log4net;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    /// <summary>
    /// Runs the handler's state machine from InitializeState: each state is announced, run and
    /// reported as completed, until a state has no successor. The run always ends in ClosedState;
    /// a state that fails without naming a successor is followed by a ClosedState with its error.
    /// </summary>
    public class OsdHandler : IOsdHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IHandlerEnvironment environment;

        public OsdHandler(IHandlerEnvironment environment)
        {
            if (environment == null)
            {
                throw new ArgumentNullException("environment");
            }

            this.environment = environment;
        }

        public event EventHandler<StartStateEventArgs> StartState;

        public event EventHandler<StateCompletedEventArgs> StateCompleted;

        public void Run(ExecContext context)
        {
            Log.InfoFormat("Run handler in context '{0}'", context);
            environment.ExecContext = context;

            AbstractState state = new InitializeState();
            while (state != null)
            {
                StartState?.Invoke(this, new StartStateEventArgs { State = state });
                var nextState = state.Next(environment);
                StateCompleted?.Invoke(this, new StateCompletedEventArgs { State = state });

                if (nextState == null && !(state is ClosedState))
                {
                    nextState = new ClosedState(new Error { Message = string.Format("State '{0}' failed", state.State) }, false);
                }

                state = nextState;
            }

            Log.Info("Handler run completed");
        }
    }
}
