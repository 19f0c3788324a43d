/*
 * Observable model of one handler activity whose State drives a running-time clock. Entering
 * InProgress shows the elapsed time and starts a one-second timer that adds a second per tick and
 * refreshes RunTimeMessage; either completed state clears the message and stops the timer.
 */
using System;
using GalaSoft.MvvmLight;

namespace Velvenor.NetCim6.OsdHandler.Model
{
    public class HandlerActivity : ViewModelBase
    {
        private TimeSpan runTime;
        private System.Timers.Timer timer;
        private HandlerActivityState state;
        private string runTimeMessage;

        public HandlerActivity()
        {
            runTime = new TimeSpan();
            runTimeMessage = string.Empty;
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the change
            // notifications raised by ticks come from that thread.
            timer = new System.Timers.Timer(1000);
            timer.Elapsed += TimerElapsed;
        }

        public Guid ID { get; set; }

        public string DisplayName { get; set; }

        public HandlerActivityState State
        {
            get
            {
                return state;
            }

            set
            {
                state = value;
                RaisePropertyChanged("State");

                switch (state)
                {
                    case HandlerActivityState.InProgress:
                        // Refreshing first shows the elapsed time at once rather than after the
                        // first tick; runTime is never reset, so re-entering InProgress continues
                        // from the accumulated value.
                        RefreshRunTimeMessage();
                        timer.Start();
                        break;

                    case HandlerActivityState.CompletedError:
                    case HandlerActivityState.CompletedSuccess:
                        RunTimeMessage = string.Empty;
                        timer.Stop();
                        break;

                    default:
                        break;
                }

            }
        }

        public string RunTimeMessage
        {
            get
            {
                return runTimeMessage;
            }

            set
            {
                runTimeMessage = value;
                RaisePropertyChanged("RunTimeMessage");
            }
        }

        private void TimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            runTime = runTime.Add(new TimeSpan(0, 0, 1));
            RefreshRunTimeMessage();
        }

        private void RefreshRunTimeMessage()
        {
            // Days are folded into hours so the clock keeps counting past a day: 1 day 2:03:04
            // becomes 26:03:04.
            int hours = runTime.Days > 0 ? runTime.Hours + (runTime.Days * 24) : runTime.Hours;
            RunTimeMessage = string.Format("{0:00}:{1:00}:{2:00}", hours, runTime.Minutes, runTime.Seconds);            
        }
    }
}
