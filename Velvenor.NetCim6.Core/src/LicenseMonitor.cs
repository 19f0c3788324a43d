/*
 * Tracks whether the license is still valid and raises LicenseExpired when its end day runs out,
 * using a Quartz scheduler. If the license is valid, Start creates the scheduler and schedules a
 * one-shot job for the last second of the end date. The job receives the delegate of a private
 * event in its data map; when that delegate runs, the monitor marks the license invalid and
 * forwards LicenseExpired. Start and Stop only act when there is no scheduler or there is one, so
 * repeated calls do nothing, and Dispose just calls Stop.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using log4net;

using Velvenor.NetCim6.Common.Licensing;

using Quartz;
using Quartz.Impl;
using Quartz.Impl.Triggers;
using Quartz.Util;

namespace Velvenor.NetCim6.Core
{
  internal class LicenseMonitor : ILicenseMonitor, IDisposable
  {
    private static readonly ILog Log = 
      LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private readonly LicenseInfo licenseInfo;
    /// <summary>
    /// Marked volatile because it may be cleared on the thread that invokes the handler while
    /// callers read it through LicenseInfo.
    /// </summary>
    private volatile bool licenseIsValid;
    private IScheduler scheduler;

    public LicenseMonitor(LicenseInfo licenseInfo)
    {
      if (licenseInfo == null)
      {
        throw new ArgumentNullException("licenseInfo");
      }
      
      this.licenseInfo = licenseInfo;
      this.licenseIsValid = licenseInfo.IsValid;
      this.scheduler = null;
    }

    public event EventHandler LicenseExpired;

    /// <summary>
    /// Returns a new object with only LicenseEnd and the current validity filled in; all other
    /// fields keep their defaults.
    /// </summary>
    public LicenseInfo LicenseInfo
    {
      get
      {
        return new LicenseInfo
        {
          LicenseEnd = licenseInfo.LicenseEnd,
          IsValid = licenseIsValid
        };
      }
    }

    public void Start()
    {
      if (this.scheduler == null)
      {
        Log.Debug("Start");

        // Must subscribe before the job is built, because the event's current delegate is what
        // gets stored in the job data; subscribing later would store null.
        this.LicenseExpiredJobCompleted += OnLicenseExpiredJobCompleted;

        ISchedulerFactory schedulerFactory = new StdSchedulerFactory();
        this.scheduler = schedulerFactory.GetScheduler().Result;
        this.scheduler.Start().Wait();

        if (licenseIsValid)
        {
          IJobDetail job = new JobDetailImpl("LicenseExpiredJob", typeof(LicenseExpiredJob));
          job.JobDataMap.Add(new KeyValuePair<string, object>("EventHandler", this.LicenseExpiredJobCompleted));

          // The last second of the end day, e.g. an end date at midnight gives 23:59:59 that same
          // day, matching the inclusive end day used by the license reader.
          DateTime triggerStartTime = licenseInfo.LicenseEnd.Date.AddDays(1).AddSeconds(-1);
          ITrigger trigger = new SimpleTriggerImpl("TriggerLicenseEnd", null, triggerStartTime);

          scheduler.ScheduleJob(job, trigger).Wait();

          Log.DebugFormat("LicenseExpiredJob successfully registered, StartTime:'{0}'", triggerStartTime.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        Log.Debug("Started");
      }
    }

    public void Stop()
    {
      if (this.scheduler != null)
      {
        Log.Debug("Stop");

        // When the license was already invalid at Start, no job exists and the delete finds
        // nothing before the shutdown.
        JobKey jobKey = new JobKey("LicenseExpiredJob");
        this.scheduler.DeleteJob(jobKey).Wait();
        this.scheduler.Shutdown().Wait();
        this.scheduler = null;

        this.LicenseExpiredJobCompleted -= OnLicenseExpiredJobCompleted;

        Log.Debug("Stopped");
      }
    }

    public void Dispose()
    {
      this.Stop();
    }

    private event EventHandler LicenseExpiredJobCompleted;

    private void OnLicenseExpiredJobCompleted(object sender, EventArgs e)
    {
      Log.Debug("LicenseExpired job completed");

      this.licenseIsValid = false;
      if (this.LicenseExpired != null)
      {
        this.LicenseExpired(this, new EventArgs());
      }
    }
  }
}
