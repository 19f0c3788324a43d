/*
 * Builds the ordering and filtering fragments used when listing network interfaces.
 * CreateOrderingString joins order definitions into a comma-separated list of property name and
 * sort direction. DoCreateConditionString turns a NetworkInterfaceFilter's name, description and
 * host ID list into condition objects, which the inherited CreateCondition combines. The helper is
 * reached only through Instance, which creates it on first access and returns the same object
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HostManagement;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// Lista oldal miatt kiegészítő util class. A számolásokat végzi.
    /// </summary>
    internal class NetworkInterfaceListingHelper : ListingHelper
    {
        /// <summary>
        /// Single shared instance, created by Instance on its first read.
        /// </summary>
        private static NetworkInterfaceListingHelper instance = null;
        #region Constructor

        /// <summary>
        /// Konstruktor függvény
        /// </summary>
        private NetworkInterfaceListingHelper() { }


        /// <summary>
        /// Singletonná tétel miatt.
        /// </summary>
        public static NetworkInterfaceListingHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new NetworkInterfaceListingHelper();
                }
                return instance;
            }
        }
        

        #endregion

        #region Public methods

        /// <summary>
        /// A rendezések alapján, felépíti a lekérdezéshez szükséges order by részt
        /// </summary>
        /// <param name="orderDefinitions">Rendezési leírók</param>
        public string CreateOrderingString(IEnumerable<OrderDefinition<NetworkInterfacePropertyName>> orderDefinitions)
        {
            var result = new System.Text.StringBuilder();
            // Null or empty input falls back to ordering by ID alone, with no direction appended.
            if (orderDefinitions != null && orderDefinitions.Any())
            {
                foreach (var actOrderDef in orderDefinitions)
                {
                    result.Append(actOrderDef.PropertyName.ToString());
                    result.Append(" ");
                    result.Append(actOrderDef.SortOrder.ToString());
                    // Every entry gets a trailing comma, so two definitions give "A Ascending,B
                    // Descending," and the trim below cuts the final comma.
                    result.Append(",");
                }
            }
            else
            {
                result.Append(NetworkInterfacePropertyName.ID.ToString());
            }
            // TrimEnd strips the final comma; the fallback "ID" is returned unchanged.
            return result.ToString().TrimEnd(new char[] { ',' });
        }
          

        #endregion

        #region Protected methods

        /// <summary>
        /// A szűrő alapján felépíti a lekérdezéshez szükséges feltételt.
        /// </summary>
        /// <param name="filter">A szűrési paramétereket tartalmazó osztály.</param>
        protected override string DoCreateConditionString(AbstractFilter filter)
        {           
            // A null filter, or one that is not a NetworkInterfaceFilter, yields null.
            var actFilter = filter as NetworkInterfaceFilter;
            if (actFilter == null)
            {
                return null;
            }
            var conditions = new List<AbstractCondition>();

            // Name and Description are skipped only when null, so an empty string still adds a
            // condition.
            if (actFilter.Name != null)
            {
                var cond = new StringContainsCondition("Name", actFilter.Name);
                conditions.Add(cond);
            }

            if (actFilter.Description != null)
            {
                var cond = new StringContainsCondition("Description", actFilter.Description);
                conditions.Add(cond);
            }

            // A null or empty host ID list adds no condition; otherwise all IDs go into one set
            // condition on HostID.
            if (actFilter.HostIDs != null && actFilter.HostIDs.Any())
            {
                var cond = new NumericCollectionCondition("HostID", actFilter.HostIDs.ToArray());
                conditions.Add(cond);
            }

            // If no field is set, an empty list is passed on and the inherited CreateCondition
            // decides the result.
            return CreateCondition(conditions);
        }

        #endregion
    }
}
