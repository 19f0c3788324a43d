/*
 * Works out a host's job status from a BIOS GUID given as text. It validates and parses the text,
 * finds the host by GUID, then checks its pending jobs that are due, using the same rules as
 * AgentRuntimeManager.GetHostBootParams. The result is null when no host matches, and NoJobs when
 * the host exists but has no due pending job. Unlike AgentRuntimeManager, reader exceptions are
 * neither caught nor wrapped here.
 */
using System;
using System.Linq;

using Velvenor.NetCim6.Common.HostJobManagement;
using Velvenor.NetCim6.Common.HostManagement;
using Velvenor.NetCim6.Common.HostRuntimeManagement;
using Velvenor.NetCim6.DataAccess;

namespace Velvenor.NetCim6.Core
{
  internal class HostRuntimeManagerREST : IHostRuntimeManagerREST
  {
    private IHostReader hostReader;
    private IHostJobReader hostJobReader;

    public HostRuntimeManagerREST(IHostReader hostReader, IHostJobReader hostJobReader)
    {
      if (hostReader == null)
      {
        throw new ArgumentNullException("hostReader");
      }
      if (hostJobReader == null)
      {
        throw new ArgumentNullException("hostJobReader");
      }
      this.hostReader = hostReader;
      this.hostJobReader = hostJobReader;
    }

    /// <summary>
    /// Null, empty or unparsable text throws ArgumentException before any lookup.
    /// </summary>
    public JobStatus? GetJobStatus(string biosGuid)
    {
      if (string.IsNullOrEmpty(biosGuid))
      {
        throw new ArgumentException("biosGuid is null or empty");
      }
      Guid biosGuidParsed;
      if (!Guid.TryParse(biosGuid, out biosGuidParsed))
      {
        throw new ArgumentException(string.Format("Invalid biosGuid '{0}'", biosGuid));
      }
      // Parsing and then calling ToString normalizes the text, so braces or uppercase input still
      // match the lowercase hyphenated form that Guid.ToString produces elsewhere.
      var filter = new HostFilter
                     {
                       BiosGuid = biosGuidParsed.ToString()
                     };
      var hosts = this.hostReader.ListHosts(filter);
      var host = hosts.Items.FirstOrDefault();

      JobStatus? jobStatus = null;
      if (host != null)
      {
        var filter2 = new HostJobFilter
                        {
                          HostID = host.ID,
                          AvailableTimeTo = DateTime.UtcNow,
                          State = HostJobState.Pending
                        };
        var jobs = this.hostJobReader.ListHostJobs(filter2);
        jobStatus = JobStatus.NoJobs;
        // A due pending job gives Pending, else the status stays NoJobs; Failed takes priority
        // over Succeeded.
        if (jobs.NumItemsFiltered > 0)
        {
          jobStatus = JobStatus.Pending;
          if (jobs.Items.Any(x => x.State == HostJobState.Failed))
          {
            jobStatus = JobStatus.Failed;
          }
          else if (jobs.Items.Any(x => x.State == HostJobState.Succeeded))
          {
            jobStatus = JobStatus.Succeeded;
          }
        }
      }
      return jobStatus;
    }
  }
}
