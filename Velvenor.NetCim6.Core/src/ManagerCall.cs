using System;
using log4net;
using Velvenor.NetCim6.Common;

namespace Velvenor.NetCim6.Core
{
    /// <summary>
    /// Runs the body of a manager call: NetCimExceptions pass through unchanged, anything else is
    /// logged and wrapped in NetCimException.
    /// </summary>
    internal static class ManagerCall
    {
        public static T Execute<T>(ILog log, string action, Func<T> body)
        {
            try
            {
                return body();
            }
            catch (NetCimException)
            {
                throw;
            }
            catch (Exception e)
            {
                log.Error("An unexpected exception occurred while " + action + ".", e);
                throw new NetCimException("An unexpected exception occurred while " + action + ".", e);
            }
        }

        public static void Execute(ILog log, string action, Action body)
        {
            Execute(log, action, () => { body(); return 0; });
        }
    }
}
