/*
 * Turns a distributed-package filter and a list of sort definitions into text fragments for
 * listing queries. Callers share one lazily created instance. CreateOrderingString builds a
 * comma-separated ordering clause. DoCreateConditionString overrides the ListingHelper hook: it
 * collects one condition object for each filter property that is set and hands the whole list to
 * the inherited CreateCondition. The two methods share no state, so they can be called in any
 * order.
 */
namespace Velvenor.NetCim6.DataAccess
{
    using System.Text;
    using Velvenor.NetCim6.Common;
    using Velvenor.NetCim6.Common.PackageManagement;
    using System.Linq;
    using System;

    internal class DistributedPackageListingHelper : ListingHelper
    {
        /// <summary>
        /// Holds the single instance, which is created on the first read of Instance and reused
        /// after that.
        /// </summary>
        private static DistributedPackageListingHelper instance;

        /// <summary>
        /// Private so that Instance is the only way to obtain an object.
        /// </summary>
        private DistributedPackageListingHelper()
        {
        }

        public static DistributedPackageListingHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DistributedPackageListingHelper();
                }

                return instance;
            }
        }

        /// <summary>
        /// Each definition becomes its property name, a space and its sort order text, and entries
        /// are joined by commas. For example, definitions (State, Descending) and (ID, Ascending)
        /// yield "State Descending,ID Ascending". A null or empty sequence falls back to ascending
        /// on ID, so the result is never empty.
        /// </summary>
        public string CreateOrderingString(System.Collections.Generic.IEnumerable<OrderDefinition<DistributedPackagePropertyName>> orderDefinitions)
        {
            var sb = new StringBuilder();

            if (orderDefinitions != null && orderDefinitions.Any())
            {
                foreach (var orderDefinition in orderDefinitions)
                {
                    sb.Append(orderDefinition.PropertyName.ToString());
                    sb.Append(" ");
                    sb.Append(orderDefinition.SortOrder.ToString());
                    // Every entry ends with a comma, and the TrimEnd in the return statement
                    // removes the trailing one.
                    sb.Append(",");
                }
            }
            else
            {
                sb.Append("ID");
                sb.Append(" ");
                sb.Append(SortOrder.Ascending.ToString());
            }

            return sb.ToString().TrimEnd(',');
        }

        protected override string DoCreateConditionString(AbstractFilter filter)
        {
            // The as-cast yields null both for a null filter and for any other filter type, and in
            // both cases the method returns null without building conditions.
            var distributedPackageFilter = filter as DistributedPackageFilter;
            if (distributedPackageFilter == null)
            {
                return null;
            }

            // Conditions are added in the order of the checks below. Properties left null or unset
            // add nothing, so a filter with nothing set passes an empty list on.
            var conditions = new System.Collections.Generic.List<AbstractCondition>();

            if (distributedPackageFilter.ID.HasValue)
            {
                var propCondition = new NumericCollectionCondition("ID", distributedPackageFilter.ID.Value);
                conditions.Add(propCondition);
            }

            // A null or empty PackageIDs collection is skipped, so it adds no restriction instead
            // of a condition with no values.
            if (distributedPackageFilter.PackageIDs != null && distributedPackageFilter.PackageIDs.Any())
            {
                var propCondition = new StringCollectionCondition("PackageID", distributedPackageFilter.PackageIDs.ToArray());
                conditions.Add(propCondition);
            }

            if (distributedPackageFilter.PackageRevision.HasValue)
            {
                var propCondition = new NumericCollectionCondition("PackageRevision", distributedPackageFilter.PackageRevision.Value);
                conditions.Add(propCondition);
            }

            if (distributedPackageFilter.ContentServerIDs != null && distributedPackageFilter.ContentServerIDs.Any())
            {
                var propCondition = new NumericCollectionCondition("ContentServerID", distributedPackageFilter.ContentServerIDs.ToArray());
                conditions.Add(propCondition);
            }

            // Only null skips this check; any other string becomes a contains condition.
            if (distributedPackageFilter.ContentServerName != null)
            {
                var propCondition = new StringContainsCondition("ContentServerName", distributedPackageFilter.ContentServerName);
                conditions.Add(propCondition);
            }

            if (distributedPackageFilter.Revision.HasValue)
            {
                var propCondition = new NumericCollectionCondition("Revision", distributedPackageFilter.Revision.Value);
                conditions.Add(propCondition);
            }

            if (distributedPackageFilter.State.HasValue)
            {
                // GetUniqueFlags splits the flags value and each part is cast to int. Cast<int> on
                // boxed enum values only works when the enum is backed by int; otherwise ToArray
                // throws InvalidCastException.
                var stateFlagsValues = distributedPackageFilter.State.Value.GetUniqueFlags<PackageDistributionState>();

                var propCondition = new NumericCollectionCondition("State", stateFlagsValues.Cast<int>().ToArray());
                conditions.Add(propCondition);
            }

            // From and To each add a separate condition on StateTime with inclusive bounds.
            // Setting both gives a closed range, and setting one gives an open-ended range.
            if (distributedPackageFilter.StateTimeFrom.HasValue)
            {
                var propCondition = new DateTimeCondition("StateTime", distributedPackageFilter.StateTimeFrom.Value, ">=");
                conditions.Add(propCondition);
            }

            if (distributedPackageFilter.StateTimeTo.HasValue)
            {
                var propCondition = new DateTimeCondition("StateTime", distributedPackageFilter.StateTimeTo.Value, "<=");
                conditions.Add(propCondition);
            }

            if (distributedPackageFilter.EntityID.HasValue)
            {
                var propCondition = new NumericCollectionCondition("EntityID", distributedPackageFilter.EntityID.Value);
                conditions.Add(propCondition);
            }

            if (distributedPackageFilter.EntityType.HasValue)
            {
                // EntityType flags are expanded the same way as State before they become an int
                // array.
                var entityTypeFlags = distributedPackageFilter.EntityType.Value.GetUniqueFlags<EntityType>();

                var propCondition = new NumericCollectionCondition("EntityType", entityTypeFlags.Cast<int>().ToArray());
                conditions.Add(propCondition);
            }

            if (distributedPackageFilter.EntityName != null)
            {
                var propCondition = new StringContainsCondition("EntityName", distributedPackageFilter.EntityName);
                conditions.Add(propCondition);
            }

            // The inherited CreateCondition combines the collected conditions into the returned
            // string.
            return this.CreateCondition(conditions);
        }
    }
}
