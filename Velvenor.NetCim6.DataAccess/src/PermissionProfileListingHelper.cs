/*
 * Builds the ordering and filter-condition text that permission-profile listing queries use. A
 * single shared instance, created on first access to Instance, supplies both strings:
 * CreateOrderingString turns caller sort definitions into a comma-separated clause, and
 * DoCreateConditionString, which overrides the ListingHelper hook, turns a PermissionProfileFilter
 * into conditions that the inherited CreateCondition combines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.Permission;

namespace Velvenor.NetCim6.DataAccess
{
    internal class PermissionProfileListingHelper : ListingHelper
    {
        private static PermissionProfileListingHelper instance;

        private PermissionProfileListingHelper() { }

        public static PermissionProfileListingHelper Instance
        {
            get
            {
                // Created on first read and reused for every later call; the private constructor
                // leaves this as the only way to obtain an instance.
                if (instance == null)
                {
                    instance = new PermissionProfileListingHelper();
                }

                return instance;
            }
        }

        #region methods for CIM - creating strings

        public string CreateOrderingString(IEnumerable<OrderDefinition<PermissionProfilePropertyName>> orderDefinitions)
        {
            StringBuilder sb = new StringBuilder();

            if (orderDefinitions != null && orderDefinitions.Any())
            {
                foreach (var item in orderDefinitions)
                {
                    sb.Append(item.PropertyName.ToString());
                    sb.Append(" ");
                    sb.Append(item.SortOrder.ToString());
                    sb.Append(",");
                }
            }
            else
            {
                // Null or empty input falls back to ascending by ID, so the query always has an
                // ordering.
                sb.Append("ID");
                sb.Append(" ");
                sb.Append(SortOrder.Ascending.ToString());
            }

            // Each entry adds property, space, order and a comma, so the final comma is trimmed to
            // leave entries joined by commas only; the default branch adds none.
            return sb.ToString().TrimEnd(new char[] { ',' });
        }

        protected override string DoCreateConditionString(AbstractFilter filter)
        {
            PermissionProfileFilter permissionProfileFilter = filter as PermissionProfileFilter;
            // A null filter, or one of another filter type, yields null rather than a condition.
            if (permissionProfileFilter == null)
                return null;

            List<AbstractCondition> conditions = new List<AbstractCondition>();

            if (permissionProfileFilter.HostGroupID.HasValue)
            {
                // The match targets the HostGroupPermission.HostGroupID path rather than a field
                // of the profile itself, with the single ID wrapped as a numeric collection.
                AbstractCondition condition = new NumericCollectionCondition("HostGroupPermission.HostGroupID", permissionProfileFilter.HostGroupID.Value);
                conditions.Add(condition);
            }

            return CreateCondition(conditions);
        }

        #endregion methods for CIM - creating strings
    }
}
