/*
 * Tracks the activities of a running job for display. SetActivities replaces the list with a new
 * observable collection, and SetActivityState and SetActivityProgress each look up one activity by
 * ID and update it in place. Unknown IDs are ignored. For download activities, a successful state
 * hides the progress bar, and progress updates also carry the transfer speed and method from
 * extendedValues.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight;
using Velvenor.NetCim6.OsdHandler.Core;
using Velvenor.NetCim6.OsdHandler.Model;

namespace Velvenor.NetCim6.OsdHandler.ViewModel
{
    public class JobExecutionViewModel : ViewModelBase
    {
        private ObservableCollection<HandlerActivity> activites;
        private string jobName;

        public JobExecutionViewModel()
        {
            activites = new ObservableCollection<HandlerActivity>();
            jobName = string.Empty;
        }

        public ObservableCollection<HandlerActivity> Activities
        {
            get { return activites; }
            set
            {
                activites = value;
                RaisePropertyChanged("Activities");
            }
        }

        public string JobName
        {
            get { return jobName; }
            set { jobName = value; RaisePropertyChanged("JobName"); }
        }



        public void SetActivities(IEnumerable<HandlerActivity> activities)
        {
            Activities = new ObservableCollection<HandlerActivity>(activities);
        }

        public void SetActivityState(Guid id, HandlerActivityState state)
        {


            // FirstOrDefault gives null when no activity has this ID, so nothing changes; if
            // several activities share an ID, only the first is updated.
            var activity = (from x in activites where x.ID == id select x).FirstOrDefault();
            if (activity != null)
            {
                activity.State = state;

                // This is an exact type comparison, so a subclass of HandlerActivityDownload does
                // not take this branch.
                if (activity.GetType() == typeof(HandlerActivityDownload))
                {
                    var download = activity as HandlerActivityDownload;
                    if (state == HandlerActivityState.CompletedSuccess)
                        download.ProgressVisibility = Visibility.Collapsed;
                }
            }
        }

        public void SetActivityProgress(Guid id, int progressMaxValue, int progressCurrentValue, IDictionary<string, string> extendedValues)
        {
            // The as-cast makes an activity that is not a HandlerActivityProgress count as not
            // found.
            var activity = (from x in activites where x.ID == id select x).FirstOrDefault() as HandlerActivityProgress;
            if (activity != null)
            {
                // The maximum is set only while it is still 0, so the first nonzero value is kept.
                // For example, updates with maximum 100 and then 200 leave it at 100.
                if (activity.ProgressMaxValue == 0)
                    activity.ProgressMaxValue = progressMaxValue;
                activity.ProgressCurrentValue = progressCurrentValue;

                if (activity.GetType() == typeof(HandlerActivityDownload))
                {
                    var download = activity as HandlerActivityDownload;
                    // A null dictionary, a missing key or a speed that long.Parse rejects all end
                    // up in the empty catch. If the speed fails, TransferMethod is not read
                    // either.
                    try
                    {
                        download.SetTransferSpeed(long.Parse(extendedValues["BytesPerSecond"]));

                        var method = extendedValues["TransferMethod"];
                        if (!string.IsNullOrEmpty(method))
                            download.TransferMethod = method;

                    }
                    catch { }
                }
            }
        }

        

        
    }
}
