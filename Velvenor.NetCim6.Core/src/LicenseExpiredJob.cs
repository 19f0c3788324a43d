/*
 * Quartz job that synchronously invokes the EventHandler stored under "EventHandler" in its job
 * data map, passing itself as sender, then returns a completed task.
 */
using System;
using System.Threading.Tasks;

using Quartz;

namespace Velvenor.NetCim6.Core
{
  internal class LicenseExpiredJob : IJob
  {
    /// <summary>
    /// Does nothing if no handler was stored.
    /// </summary>
    public Task Execute(IJobExecutionContext context)
    {
      EventHandler eventHandler = (EventHandler)context.JobDetail.JobDataMap.Get("EventHandler");
      if (eventHandler != null)
      {
        eventHandler(this, new EventArgs());
      }
      return Task.CompletedTask;
    }
  }
}
