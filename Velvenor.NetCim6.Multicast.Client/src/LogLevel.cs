/*
 * Severity levels exposed to callers; Unknown is what unmapped levels become, and the client
 * constructor rejects it.
 */
namespace Velvenor.NetCim6.Multicast.Client
{
    public enum LogLevel
    {
        Unknown,
        Trace,
        Debug,
        Info,
        Warning,
        Error,
        Fatal,
        Off,
    }
}
