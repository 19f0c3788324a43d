using System;
using System.Collections.Generic;
using Velvenor.NetCim6.OsdHandler.Model;
using CommonServiceLocator;
using Velvenor.NetCim6.OsdHandler.ViewModel;
using Velvenor.NetCim6.OsdHandler.Util;

namespace Velvenor.NetCim6.OsdHandler.Service
{
    /// <summary>
    /// Forwards job progress from the handler to JobExecutionViewModel.
    /// </summary>
    public class JobExecutionService : IJobExecutionService
    {
        /// <summary>
        /// Calls the view model on the caller's thread; the other members go through
        /// DispatchService.Invoke.
        /// </summary>
        public void SetActivityState(Guid id, HandlerActivityState state)
        {
            ServiceLocator.Current.GetInstance<JobExecutionViewModel>().SetActivityState(id, state);
        }

        public void ShowJobExecution(string jobName, IEnumerable<HandlerActivity> activities)
        {
            // Name and activities are set before the job execution view is switched in.
            DispatchService.Invoke(new Action(() =>
                {
                    ServiceLocator.Current.GetInstance<JobExecutionViewModel>().JobName = jobName;
                    ServiceLocator.Current.GetInstance<JobExecutionViewModel>().SetActivities(activities);
                                       }));
            ((IViewService) ServiceLocator.Current.GetService(typeof (IViewService))).SetJobExecutionView();
        }

        public void SetActivityProgress(Guid id, int progressMaxValue, int progressCurrentValue,
                                        IDictionary<string, string> extendedValues)
        {
            // Progress updates are marshalled through DispatchService so the view model is updated
            // there.
            DispatchService.Invoke(new Action(() =>
                ServiceLocator.Current.GetInstance<JobExecutionViewModel>().SetActivityProgress(id, progressMaxValue,
                                                                                                progressCurrentValue,
                                                                                                extendedValues)));
        }
    }
}
