/*
 * Puts business rules in front of hardware type storage. Except for listing, each operation first
 * calls the matching validation method and then forwards the same arguments to the data access
 * object. A failed check throws before storage is touched. NetCim exceptions pass through
 * unchanged, and any other exception is wrapped in a NetCimException that keeps the original as
 * its inner exception.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HardwareTypeManagement;
using Velvenor.NetCim6.DataAccess;

namespace Velvenor.NetCim6.Core.HardwareTypeManagement
{
    internal class HardwareTypeManager : IHardwareTypeManager
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IHardwareTypeValidation validation;
        private readonly IHardwareTypeDataAccess dataAccess;

        public HardwareTypeManager(IHardwareTypeValidation validation, IHardwareTypeDataAccess dataAccess)
        {
            if (validation == null) throw new ArgumentNullException("validation");
            if (dataAccess == null) throw new ArgumentNullException("dataAccess");

            this.validation = validation;
            this.dataAccess = dataAccess;
        }

        public ListResult<HardwareType> ListHardwareTypes(HardwareTypeFilter filter = null, IEnumerable<OrderDefinition<HardwareTypePropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
        {
            try
            {
                // Listing skips validation, and the filter, ordering and paging values go to the
                // data access layer as given.
                return dataAccess.ListHardwareTypes(filter, orderDefinitions, skip, take);
            }
            catch (NetCimDataAccessException)
            {
                // Data access exceptions are rethrown with their original stack trace.
                throw;
            }
            catch (Exception ex) // Should never happen...
            {
                // Any other exception type is turned into a NetCimException with the original kept
                // as its inner exception.
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }

        public HardwareType GetHardwareType(int id)
        {
            try
            {
                // Existence is confirmed before the read, so an unknown ID surfaces as a business
                // error.
                validation.ValidateGetHardwareType(id);
                return dataAccess.GetHardwareType(id);
            }
            catch (NetCimException)
            {
                throw;
            }
            catch (Exception ex) // Should never happen...
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }

        public int AddHardwareType(HardwareTypeAttributes attributes)
        {
            // The null check sits outside the try block, so the ArgumentNullException reaches the
            // caller unwrapped.
            if (attributes == null) throw new ArgumentNullException("attributes");
            try
            {
                validation.ValidateAddHardwareType(attributes);
                return dataAccess.AddHardwareType(attributes);
            }
            catch (NetCimException)
            {
                throw;
            }
            catch (Exception ex) // Should never happen...
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }

        public bool UpdateHardwareType(int id, HardwareTypeAttributes attributes)
        {
            if (attributes == null) throw new ArgumentNullException("attributes");
            try
            {
                validation.ValidateUpdateHardwareType(id, attributes);
                // The returned bool is the data access result, passed on without interpretation.
                return dataAccess.UpdateHardwareType(id, attributes); 
            }
            catch (NetCimException)
            {
                throw;
            }
            catch (Exception ex) // Should never happen...
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }

        }

        /// <summary>
        /// With params, one call can delete several IDs, for example DeleteHardwareTypes(3, 8).
        /// </summary>
        public void DeleteHardwareTypes(params int[] ids)
        {
            try
            {
                // The whole batch is validated before any deletion starts, so one bad ID stops the
                // delete for all of them. A null ids argument makes ToArray throw
                // ArgumentNullException inside validation, and the catch-all below wraps it.
                validation.ValidateDeleteHardwareTypes(ids);
                dataAccess.DeleteHardwareTypes(ids);
            }
            catch (NetCimException)
            {
                throw;
            }
            catch (Exception ex) // Should never happen...
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }
    }
}
