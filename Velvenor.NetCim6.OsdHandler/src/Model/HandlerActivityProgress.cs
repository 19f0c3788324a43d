/*
 * Adds progress-bar values to an activity; the bar stays collapsed until a maximum is set, because
 * assigning ProgressMaxValue always switches ProgressVisibility to Visible.
 */
using System.Windows;

namespace Velvenor.NetCim6.OsdHandler.Model
{
    public class HandlerActivityProgress : HandlerActivity
    {
        private int progressMaxValue;
        private int progressCurrentValue;
        private Visibility progressVisibility;

        public HandlerActivityProgress()
        {
            // Nothing in this class sets visibility back to Collapsed once a maximum has been
            // assigned.
            ProgressVisibility = Visibility.Collapsed;
        }

        public Visibility ProgressVisibility
        {
            get
            {
                return progressVisibility;
            }

            set
            {
                progressVisibility = value;
                RaisePropertyChanged("ProgressVisibility");
            }
        }

        public int ProgressMaxValue
        {
            get
            {
                return progressMaxValue;
            }

            set
            {
                progressMaxValue = value;
                ProgressVisibility = Visibility.Visible;
                RaisePropertyChanged("ProgressMaxValue");
            }
        }

        public int ProgressCurrentValue
        {
            get
            {
                return progressCurrentValue;
            }

            set
            {
                // The current value is stored as given, with no clamping to ProgressMaxValue and
                // no effect on visibility.
                progressCurrentValue = value;
                RaisePropertyChanged("ProgressCurrentValue");
            }
        }

    }
}
