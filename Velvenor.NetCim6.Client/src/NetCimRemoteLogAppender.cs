using log4net.Appender;
using log4net.Core;
using log4net.Repository;
using Velvenor.NetCim6.Common.LogManagement;
using System;
using System.Linq;
using System.Timers;

namespace Velvenor.NetCim6.Client
{
  /// <summary>
  /// A buffering appender, which sends the log via a NetCimServerProxy to a remote NetCim server.
  /// </summary>
  public class NetCimRemoteLogAppender : BufferingAppenderSkeleton
  {
    /// <summary>
    /// Created only when IntervalSeconds is positive; otherwise flushing relies on the buffer
    /// filling.
    /// </summary>
    private Timer timer;

    /// <summary>
    /// Runs before log4net sets properties, so IntervalSeconds is still 0 and no timer starts here;
    /// log4net calls ActivateOptions again once configured.
    /// </summary>
    public NetCimRemoteLogAppender()
    {
      ActivateOptions();
    }

    /// <remarks>
    /// Propertyname is determined by log4net's binding of parameters.
    /// </remarks>
    public int IntervalSeconds
    { get; set; }

    public string LogServer
    { get; set; }

    public int Port
    { get; set; }

    public override void ActivateOptions()
    {
      // IntervalSeconds 30 gives a 30000 ms timer; zero or negative disables timed flushing.
      timer?.Dispose();
      if (IntervalSeconds > 0)
      {
        timer = new Timer(IntervalSeconds * 1000);
        timer.Elapsed += (s, a) =>
        {
		// Flushing only when BufferSize is positive skips the timer flush in unbuffered mode,
		// where each event is sent at once.
		if (BufferSize > 0) Flush();
	    };

        // When the repository shuts down, shutdown the timer thread as well to let the application close.
        log4net.LogManager.GetRepository().ShutdownEvent += (s, a) => { timer.Stop(); };

        timer.Start();
      }

      // Base activation must run even with no timer, to set up the buffer.
      base.ActivateOptions();
    }

    protected override void SendBuffer(LoggingEvent[] events)
    {
      // A Port of 0 or less falls back to 80, matching the proxy default.
      var serverPort = Port > 0 ? Port : 80;

      // A fresh proxy is opened and closed for every batch, so no connection stays open between
      // flushes.
      using (var proxy = new NetCimServerProxy(LogServer, serverPort))
        proxy.LogManager.AddLogEntries(events.Select(e => GetLogEntry(e)), Environment.MachineName, Environment.UserName);
    }

    private LogEntryAttributes GetLogEntry(LoggingEvent loggingEvent)
    {
      // The timestamp is converted to UTC so that entries from machines in different time zones
      // can be compared.
      return new LogEntryAttributes
      {
        LogTime = loggingEvent.TimeStamp.ToUniversalTime(),
        Application = loggingEvent.Domain,
        LogLevelName = loggingEvent.Level.ToString(),
        Logger = loggingEvent.LoggerName,
        Message = loggingEvent.RenderedMessage,
        Exception = loggingEvent.GetExceptionString()
      };
    }
  }
}
