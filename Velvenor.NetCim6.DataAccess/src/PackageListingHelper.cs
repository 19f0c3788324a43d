/*
 * Builds ordering and condition text for package listings in the same way as the
 * distributed-package helper, through one lazily created instance. CreateOrderingString turns sort
 * definitions into a comma-separated clause, with ID ascending as the default.
 * DoCreateConditionString maps each set PackageFilter property to a condition and passes the list
 * to the inherited CreateCondition.
 */
namespace Velvenor.NetCim6.DataAccess
{
    using System.Text;
    using Velvenor.NetCim6.Common;
    using Velvenor.NetCim6.Common.PackageManagement;
    using System.Linq;
    using System;

    internal class PackageListingHelper : ListingHelper
    {
        /// <summary>
        /// The single shared instance, filled on the first read of Instance.
        /// </summary>
        private static PackageListingHelper instance;

        private PackageListingHelper()
        {
        }

        public static PackageListingHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PackageListingHelper();
                }

                return instance;
            }
        }

        /// <summary>
        /// For a single definition (Revision, Descending), the loop writes "Revision Descending,"
        /// and TrimEnd drops the trailing comma. Null or empty input yields the ID ascending
        /// default.
        /// </summary>
        public string CreateOrderingString(System.Collections.Generic.IEnumerable<OrderDefinition<PackagePropertyName>> orderDefinitions)
        {
            var sb = new StringBuilder();

            if (orderDefinitions != null && orderDefinitions.Any())
            {
                foreach (var orderDefinition in orderDefinitions)
                {
                    sb.Append(orderDefinition.PropertyName.ToString());
                    sb.Append(" ");
                    sb.Append(orderDefinition.SortOrder.ToString());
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
            // Any filter that is not a PackageFilter, including null, returns null.
            var packageFilter = filter as PackageFilter;
            if (packageFilter == null)
            {
                return null;
            }

            var conditions = new System.Collections.Generic.List<AbstractCondition>();

            // Here ID is text matched with a contains condition, unlike the numeric Revision and
            // EntityID checks; only null skips it.
            if (packageFilter.ID != null)
            {
                var propCondition = new StringContainsCondition("ID", packageFilter.ID);
                conditions.Add(propCondition);
            }

            if (packageFilter.Revision.HasValue)
            {
                var propCondition = new NumericCollectionCondition("Revision", packageFilter.Revision.Value);
                conditions.Add(propCondition);
            }

            // Both bounds on RevisionTime are inclusive and independent, so either can be set
            // alone.
            if (packageFilter.RevisionTimeFrom.HasValue)
            {
                var propCondition = new DateTimeCondition("RevisionTime", packageFilter.RevisionTimeFrom.Value, ">=");
                conditions.Add(propCondition);
            }

            if (packageFilter.RevisionTimeTo.HasValue)
            {
                var propCondition = new DateTimeCondition("RevisionTime", packageFilter.RevisionTimeTo.Value, "<=");
                conditions.Add(propCondition);
            }

            if (packageFilter.EntityID.HasValue)
            {
                var propCondition = new NumericCollectionCondition("EntityID", packageFilter.EntityID.Value);
                conditions.Add(propCondition);
            }

            if (packageFilter.EntityType.HasValue)
            {
                // GetUniqueFlags splits the combined value first, and Cast<int> then requires the
                // EntityType enum to be backed by int.
                var entityTypeFlags = packageFilter.EntityType.Value.GetUniqueFlags<EntityType>();

                var propCondition = new NumericCollectionCondition("EntityType", entityTypeFlags.Cast<int>().ToArray());
                conditions.Add(propCondition);
            }

            if (packageFilter.EntityName != null)
            {
                var propCondition = new StringContainsCondition("EntityName", packageFilter.EntityName);
                conditions.Add(propCondition);
            }

            // Unset properties contribute nothing, so the list passed here may be empty.
            return this.CreateCondition(conditions);
        }
    }
}
