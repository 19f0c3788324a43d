/*
 * Compares the database's latest revision with the number the caller expects and throws
 * NetCimDataAccessException when they differ. Equality is exact, so a newer database fails just
 * like an older one. That exception passes out unchanged; any other failure while creating the
 * reader or querying is logged and wrapped in NetCimException.
 */
using System;
using System.Reflection;
using log4net;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.DataAccess;

namespace Velvenor.NetCim6.Core
{
  class DatabaseRevisionHandler
  {
    static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    public void CheckDatabaseRevision(int expectedRevisionNumber)
    {
      try
      {
        Log.Debug("CheckDatabaseRevision");

        var revisionReader = RevisionReaderFactory.CreateRevisionReader();
        var currentRevisionNumber = revisionReader.GetLatestRevision();
        if (currentRevisionNumber != expectedRevisionNumber)
        {
          throw new NetCimDataAccessException(String.Format("Invalid database revision detected, Expected:'{0}' Current:'{1}'", expectedRevisionNumber, currentRevisionNumber));
        }

        Log.DebugFormat("CheckDatabaseRevision done, RevisionNumber:'{0}'", currentRevisionNumber);
      }
      catch (NetCimDataAccessException)
      {
        throw;
      }
      catch (Exception ex)
      {
        Log.Error("CheckDatabaseRevision failed", ex);
        throw new NetCimException("CheckDatabaseRevision failed", ex);
      }
    }
  }
}
