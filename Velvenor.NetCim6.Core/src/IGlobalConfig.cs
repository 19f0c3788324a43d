/*
 * Exposes read-only global settings for job summary span, log and package cleanup ages and timing,
 * and multicast transfer; only the connection timeout and log cleanup time are TimeSpans, and the
 * minimum file size is a long.
 */
using System;

namespace Velvenor.NetCim6.Core
{
    internal interface IGlobalConfig
    {
        int JobSummaryStateSpanInDays { get; }
        int MaxAgeLogEntryDebug { get; }
        int MaxAgeLogEntryInfoWarnErrorFatal { get; }
        TimeSpan LogEntryCleanupTime { get; }
        int MaxAgePackageNotReferenced { get; }
        int PackageCleanupInterval { get; }
        int MulticastCommandPort { get; }
        TimeSpan MulticastConnectionTimeout { get; }
        int MulticastRetransmissionLimit { get; }
        long MulticastMinimumFileSize { get; }
    }
}
