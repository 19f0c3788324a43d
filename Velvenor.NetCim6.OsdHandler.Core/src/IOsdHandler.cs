/*
 * Contract for running the handler in one execution context while raising events when states start
 * and complete.
 */
using System;
namespace Velvenor.NetCim6.OsdHandler.Core
{
    public interface IOsdHandler
    {
        event EventHandler<StartStateEventArgs> StartState;

        event EventHandler<StateCompletedEventArgs> StateCompleted;

        void Run(ExecContext context);
    }
}
