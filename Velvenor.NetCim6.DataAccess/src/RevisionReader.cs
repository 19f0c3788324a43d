/*
 * Reads the highest revision number stored in the Revision table, opening its own context for each
 * call. Any failure is logged and rethrown as a NetCimDataAccessException.
 */
using System;
using System.Linq;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Entities;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// Reads the schema revision of the database from the Revision table.
    /// </summary>
    internal class RevisionReader : IRevisionReader
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public int GetLatestRevision()
        {
            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    // Max over an empty Revision table throws, so an empty table also ends in the
                    // wrapped exception.
                    return context.Revision.Max(x => x.RevisionNumber);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error while reading database revision.", ex);
                throw new NetCimDataAccessException("Error while reading database revision.", ex);
            }
        }
    }
}
