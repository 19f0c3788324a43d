/*
 * Builds the ordering and filter-condition text for virtual OS listing queries. One shared
 * instance, created on first access to Instance, is reused. CreateOrderingString turns sort
 * definitions into a comma-joined clause that defaults to ascending ID. DoCreateConditionString,
 * which overrides the ListingHelper hook, converts each set field of a VirtualOSFilter into a
 * condition and hands the list to the inherited CreateCondition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.VirtualOSManagement;

namespace Velvenor.NetCim6.DataAccess
{
    internal class VirtualOSListingHelper : ListingHelper
    {
        private static VirtualOSListingHelper instance;

        private VirtualOSListingHelper() { }

        public static VirtualOSListingHelper Instance
        {
            get
            {
                // Lazily created on first read; the private constructor makes this the only source
                // of instances.
                if (instance == null)
                {
                    instance = new VirtualOSListingHelper();
                }

                return instance;
            }
        }

        #region methods for CIM - creating strings

        public string CreateOrderingString(IEnumerable<OrderDefinition<VirtualOSPropertyName>> orderDefinitions)
        {
            StringBuilder sb = new StringBuilder();

            // Any() is checked as well as null, so an empty sequence gets the ID default instead
            // of an empty clause.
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
                sb.Append("ID");
                sb.Append(" ");
                sb.Append(SortOrder.Ascending.ToString());
            }

            // Only the trailing comma from the last entry is removed; the default branch has none
            // to strip.
            return sb.ToString().TrimEnd(new char[] { ',' });
        }

        protected override string DoCreateConditionString(AbstractFilter filter)
        {
            VirtualOSFilter virtualOSFilter = filter as VirtualOSFilter;
            // Returns null for a null filter or for any filter that is not a VirtualOSFilter.
            if (virtualOSFilter == null)
                return null;

            List<AbstractCondition> conditions = new List<AbstractCondition>();

            if (virtualOSFilter.ID.HasValue)
            {
                NumericCollectionCondition condition = new NumericCollectionCondition("ID", virtualOSFilter.ID.Value);
                conditions.Add(condition);
            }

            // Name is skipped only when null; an empty string still adds a contains condition.
            if (virtualOSFilter.Name != null)
            {
                StringContainsCondition condition = new StringContainsCondition("Name", virtualOSFilter.Name);
                conditions.Add(condition);
            }

            if (virtualOSFilter.OSVersion.HasValue)
            {
                // The values GetUniqueFlags returns are cast to int and passed together as one
                // collection condition; the same pattern repeats for OSArchitecture and
                // PackageDistributionState.
                var values = virtualOSFilter.OSVersion.Value.GetUniqueFlags();
                NumericCollectionCondition condition = new NumericCollectionCondition("OSVersion", values.Cast<int>().ToArray());
                conditions.Add(condition);
            }

            if (virtualOSFilter.OSArchitecture.HasValue)
            {
                var values = virtualOSFilter.OSArchitecture.Value.GetUniqueFlags();
                NumericCollectionCondition condition = new NumericCollectionCondition("OSArchitecture", values.Cast<int>().ToArray());
                conditions.Add(condition);
            }

            if (virtualOSFilter.PackageDistributionState.HasValue)
            {
                var values = virtualOSFilter.PackageDistributionState.Value.GetUniqueFlags();
                NumericCollectionCondition condition = new NumericCollectionCondition("PackageDistributionState", values.Cast<int>().ToArray());
                conditions.Add(condition);
            }

            // Conditions are added in the order ID, Name, OSVersion, OSArchitecture,
            // PackageDistributionState; if no field is set, the list passed is empty.
            return CreateCondition(conditions);
        }

        #endregion methods for CIM - creating strings
    }
}
