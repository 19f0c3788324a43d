using Velvenor.NetCim6.OsdHandler.Model;
using GalaSoft.MvvmLight;
using System.Collections.ObjectModel;


namespace Velvenor.NetCim6.OsdHandler.ViewModel
{
    /// <summary>
    /// View model used by the BootMenu view
    /// </summary>
    public class BootMenuViewModel : ViewModelBase
    {
        private ObservableCollection<OsdSequence> osdSequences;
        private bool controlsEnabled;


        public BootMenuViewModel()
        {
            osdSequences = new ObservableCollection<OsdSequence>();
            // Menu controls start disabled and stay that way until ControlsEnabled is set.
            ControlsEnabled = false;
        }

        /// <summary>
        /// Gets or sets the collection used to bind the buttons to
        /// the items control.
        /// </summary>
        public ObservableCollection<OsdSequence> OsdSequences
        {
            get
            {
                return (osdSequences);
            }

            // Replacing the collection raises OsdSequences; adding or removing items notifies
            // through the collection itself.
            set
            {
                osdSequences = value;
                RaisePropertyChanged("OsdSequences");
            }
        }

        /// <summary>
        /// Gets or sets whether the controls are enabled or not
        /// </summary>
        public bool ControlsEnabled
        {
            get
            {
                return (controlsEnabled);
            }

            set
            {
                controlsEnabled = value;
                RaisePropertyChanged("ControlsEnabled");
            }
        }
    }
}
