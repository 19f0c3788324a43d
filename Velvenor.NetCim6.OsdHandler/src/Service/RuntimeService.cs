/*
 * Tracks whether a debug console is open and holds back process exit until it closes. Start
 * creates one DebugModeHandler and routes both its started and closed events to a handler that
 * copies IsActive into a flag; Exit, when the flag is set, shows a waiting status and polls the
 * flag before ending the process.
 */
using System;
using System.Threading.Tasks;
using CommonServiceLocator;
using Velvenor.NetCim6.OsdHandler.Model;
using Velvenor.NetCim6.OsdHandler.Util;

namespace Velvenor.NetCim6.OsdHandler.Service
{
    /// <summary>
    /// The RuntimeService handles actions related to the handler application runtime.
    /// </summary>
    public class RuntimeService : IRuntimeService
    {

        #region Members
        
        private DebugModeHandler debugModeHandler;
        private bool debugModeIsActive;

        #endregion

        #region Constructors

        public RuntimeService()
        {
            debugModeIsActive = false;
        }

        #endregion

        #region Methods

        /// <summary>
        /// As async void, this returns to the caller at the first await and cannot be awaited; the
        /// process ends inside this method through Environment.Exit.
        /// </summary>
        public async void Exit(int exitCode = 0)
        { 
            if (debugModeIsActive)
            {
                IStatusService statusService = (IStatusService)ServiceLocator.Current.GetService(typeof(IStatusService));
                statusService.SetStatus(HandlerActivityState.InProgress, "Waiting for debug console to be closed...");
                await WaitForDebugAsync();
            }

            if (debugModeHandler != null)
            {
                debugModeHandler.DebugHandlerStarted -= DebugHandlerActiveStateChanged;
                debugModeHandler.DebugHandlerClosed -= DebugHandlerActiveStateChanged;
            }

            Environment.Exit(exitCode);
        }

        private async Task WaitForDebugAsync()
        {          
           // Checks the flag every 100 ms and continues only after a debug event has set it to
           // false.
           while(debugModeIsActive)
            {
                await Task.Delay(100);
            }            
        }

        public void Start()
        {
            // The null check means repeated Start calls add no duplicate subscriptions; without
            // any Start call the flag stays false and Exit ends at once.
            if (debugModeHandler == null)
            {
                debugModeHandler = new DebugModeHandler();
                debugModeHandler.DebugHandlerStarted += DebugHandlerActiveStateChanged;
                debugModeHandler.DebugHandlerClosed += DebugHandlerActiveStateChanged;
            }
        }

        private void DebugHandlerActiveStateChanged(object sender, DebugHandlerEventArgs e)
        {
            debugModeIsActive = e.IsActive;
        }

        #endregion

    }
}
