/*
 * Serves requests from a machine identified by its BIOS GUID: it reports the host's job status and
 * the default boot image, attaches reported network interfaces to the host, or stores log entries
 * with their times moved to UTC. Each public method finds the host by filtering the host reader on
 * the GUID string and taking the first match. An unknown GUID gives a null host rather than an
 * error. Unexpected exceptions are wrapped in NetCimException, while NetCimException (or
 * NetCimDataAccessException on the log path) passes through unchanged so it is not wrapped twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using log4net;

using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.BootImageManagement;
using Velvenor.NetCim6.Common.HostJobManagement;
using Velvenor.NetCim6.Common.HostManagement;
using Velvenor.NetCim6.Common.LogManagement;
using Velvenor.NetCim6.Common.HostRuntimeManagement;
using Velvenor.NetCim6.DataAccess;

namespace Velvenor.NetCim6.Core
{
  internal class AgentRuntimeManager : IAgentRuntimeManager
  {
    private readonly IHostReader hostReader;
    private readonly IHostJobReader hostJobReader;
    private readonly IBootImageManager bootImageManager;
    private readonly IInternalNetworkInterfaceManager networkInterfaceManager;
    private readonly ILogWriter logWriter;

    private static readonly ILog Log =
      LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    
    /// <summary>
    /// All five collaborators are required; a null one throws ArgumentNullException naming it, so
    /// the methods below never need to check them.
    /// </summary>
    public AgentRuntimeManager(
      IHostReader hostReader, 
      IHostJobReader hostJobReader,
      IBootImageManager bootImageManager,
      IInternalNetworkInterfaceManager networkInterfaceManager,
      ILogWriter logWriter)
    {
      if (hostReader == null)
      {
        throw new ArgumentNullException("hostReader");
      }
      if (hostJobReader == null)
      {
        throw new ArgumentNullException("hostJobReader");
      }
      if (bootImageManager == null)
      {
        throw new ArgumentNullException("bootImageManager");
      }
      if (networkInterfaceManager == null)
      {
        throw new ArgumentNullException("networkInterfaceManager");
      }
      if (logWriter == null)
      {
        throw new ArgumentNullException("logWriter");
      }

      this.hostReader = hostReader;
      this.hostJobReader = hostJobReader;
      this.bootImageManager = bootImageManager;
      this.networkInterfaceManager = networkInterfaceManager;
      this.logWriter = logWriter;
    }
    
    /// <summary>
    /// For an unknown GUID, Host and JobStatus stay null but the default boot image is still looked
    /// up, so an unregistered machine still gets boot parameters. DefaultBootImage is null when no
    /// image is flagged as default, and if several are, the reader's first one is used.
    /// </summary>
    public HostBootParams GetHostBootParams(Guid biosGuid)
    {
      var host = this.FindHostByBiosGuid(biosGuid);
      JobStatus? jobStatus = null;
      if (host != null)
      {
        try
        {
          // Only pending jobs whose available time is at or before the current UTC time count, so
          // jobs scheduled for later give NoJobs.
          var filter = new HostJobFilter { HostID = host.ID, AvailableTimeTo = DateTime.UtcNow, State = HostJobState.Pending };
          var jobs = this.hostJobReader.ListHostJobs(filter);
          jobStatus = JobStatus.NoJobs;
          // A due pending job gives Pending; without one the status stays NoJobs. The Failed
          // check runs before the Succeeded check, so any failed job wins over succeeded ones.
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
        catch (NetCimException)
        {
          throw;
        }
        catch (Exception ex)
        {
          Log.Error("Listing jobs for host failed", ex);
          throw new NetCimException("Listing jobs for host failed", ex);
        }
      }

      BootImage defaultBootImage = null;
      try
      {
        var filterDefaultBootImageFilter = new BootImageFilter { IsDefault = true };
        defaultBootImage = this.bootImageManager.ListBootImages(filterDefaultBootImageFilter).Items.FirstOrDefault();
      }
      catch (NetCimException)
      {
        throw;
      }
      catch (Exception ex)
      {
        Log.Error("Get default boot image failed", ex);
        throw new NetCimException("Get default boot image failed", ex);
      }
      
      return new HostBootParams { Host = host, JobStatus = jobStatus, DefaultBootImage = defaultBootImage };
    }

    /// <summary>
    /// Stamps every interface with the found host's ID before handing the whole sequence to the
    /// interface manager; for an unknown GUID nothing is stored and no error is raised.
    /// </summary>
    public void SetNetworkInterfaces(Guid biosGuid, IEnumerable<NetworkInterfaceAttributes> networkInterfaces)
    {
      var host = this.FindHostByBiosGuid(biosGuid);
      if (host != null)
      {
        foreach (var networkInterfaceAttributes in networkInterfaces)
        {
          networkInterfaceAttributes.HostID = host.ID;
        }
        
        this.networkInterfaceManager.AddNetworkInterfaces(networkInterfaces);        
      }
    }

    public void AddLogEntriesByGuid(IEnumerable<LogEntryAttributes> logEntries, DateTime currentLocalTime, Guid biosGuid, string userName)
    {
      try
      {
        var host = this.hostReader.ListHosts(new HostFilter { BiosGuid = biosGuid.ToString() }).Items.FirstOrDefault();
        // Log entries from an unregistered machine are filed under the GUID text instead of a host
        // name.
        var hostName = host != null ? host.Name : biosGuid.ToString();

        var utcTime = DateTime.UtcNow;
        Log.DebugFormat("UTC time '{0}'", utcTime);
        Log.DebugFormat("Sender's local time '{0}'", currentLocalTime);

        // Sender's local time minus server UTC is the sender's UTC offset plus any clock drift and
        // transit delay, which the rounding below absorbs.
        var offset = currentLocalTime - utcTime;
        Log.DebugFormat("Offset '{0:00}:{1:00}:{2:00}'", offset.Hours, offset.Minutes, offset.Seconds);

        // Rounds only the minutes part to the nearest quarter hour and drops seconds and days: an
        // offset of 2:14:50 gives Minutes 14, 14/60*4 = 0.93, rounded to 1, times 15 = 15 minutes,
        // so the offset becomes 2:15. Negative offsets round the same way, e.g. -44 minutes
        // becomes -45.
        var offsetMinutes = (int)(Math.Round(offset.Minutes/60.0*4)/4*60);
        Log.DebugFormat("Offset minutes '{0}'", offsetMinutes);

        var roundedOffset = new TimeSpan(0, offset.Hours, offsetMinutes, 0);
        Log.DebugFormat("Rounded offset '{0:00}:{1:00}:{2:00}'", roundedOffset.Hours, roundedOffset.Minutes, roundedOffset.Seconds);

        // Subtracting the rounded offset turns sender-local times into UTC, e.g. 14:00 sent with a
        // +2:00 offset is stored as 12:00.
        logEntries.ToList().ForEach(x => x.LogTime = x.LogTime.Subtract(roundedOffset));

        this.logWriter.AddLogEntries(logEntries, hostName, userName);
      }
      catch (NetCimDataAccessException)
      {
        throw;
      }
      catch (Exception ex)
      {
        throw new NetCimException("An unexpected exception occurred while adding log entries.", ex);
      }
    }

    /// <summary>
    /// Returns null when no host has this GUID; only reader failures raise an exception, logged
    /// with the GUID.
    /// </summary>
    private Host FindHostByBiosGuid(Guid biosGuid)
    {
      try
      {
        var filter = new HostFilter { BiosGuid = biosGuid.ToString() };
        return this.hostReader.ListHosts(filter).Items.FirstOrDefault();
      }
      catch (NetCimException)
      {
        throw;
      }
      catch (Exception ex)
      {
        var msg = string.Format("Find host by biosGuid '{0}' failed", biosGuid);
        Log.Error(msg, ex);
        throw new NetCimException(msg, ex);
      }
    }
  }
}
