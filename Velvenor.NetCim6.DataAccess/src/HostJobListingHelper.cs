/*
 * Builds the ordering and filter condition strings for host job listings. CreateOrderingString
 * turns order definitions into comma-separated "property direction" pairs and falls back to ID
 * descending. DoCreateConditionString maps each set field of a HostJobFilter to a condition:
 * substring matches for names, value sets for the ID and flag enums, boolean conditions for flags,
 * and ">=" or "<=" comparisons for times. It then passes the list to the inherited
 * CreateCondition. The shared Instance is created lazily on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HostJobManagement;

namespace Velvenor.NetCim6.DataAccess
{
    internal class HostJobListingHelper : ListingHelper
    {
        private static HostJobListingHelper instance;

        private HostJobListingHelper()
        {
        }

        public static HostJobListingHelper Instance
        {
            get
            {
                // Created once on first access and reused afterwards; the private constructor
                // keeps other code from making another.
                if (instance == null)
                {
                    instance = new HostJobListingHelper();
                }

                return instance;
            }
        }

        public string CreateOrderingString(IEnumerable<OrderDefinition<HostJobPropertyName>> orderDefinitions)
        {
            StringBuilder orderString = new StringBuilder();

            // Null or empty input gives the default ordering on ID. Otherwise a comma follows
            // every pair and TrimEnd removes the last one, so P Ascending alone becomes "P
            // Ascending".
            if (orderDefinitions != null && orderDefinitions.Any())
            {
                foreach (OrderDefinition<HostJobPropertyName> orderDefinition in orderDefinitions)
                {
                    orderString.Append(orderDefinition.PropertyName.ToString());
                    orderString.Append(" ");
                    orderString.Append(orderDefinition.SortOrder.ToString());
                    orderString.Append(",");
                }
            }
            else
            {
                orderString.Append("ID");
                orderString.Append(" ");
                orderString.Append(SortOrder.Descending.ToString());
            }

            return orderString.ToString().TrimEnd(',');
        }

        protected override string DoCreateConditionString(AbstractFilter filter)
        {
            HostJobFilter localFilter = filter as HostJobFilter;
            // Returns null for anything that is not a HostJobFilter, including a null filter.
            if (localFilter == null)
            {
                return null;
            }

            List<AbstractCondition> conditions = new List<AbstractCondition>();

            conditions = new List<AbstractCondition>();
            if (localFilter.Name != null)
            {
                StringContainsCondition nameCondition
                    = new StringContainsCondition("Name", localFilter.Name);
                conditions.Add(nameCondition);
            }

            // Type and State are expanded through GetUniqueFlags, and each resulting value is cast
            // to int, so the column is matched against that set.
            if (localFilter.Type.HasValue)
            {
                List<HostJobType> typeFlags
                    = localFilter.Type.Value.GetUniqueFlags();
                NumericCollectionCondition typeCondition = new NumericCollectionCondition("Type",
                                typeFlags.Cast<int>().ToArray());

                conditions.Add(typeCondition);
            }

            // Nullable booleans add a condition only when set, so false is a real filter and null
            // means no restriction on the column.
            if (localFilter.WakeOnLanEnabled != null)
            {
                BoolCondition wakeOnLanEnabled
                    = new BoolCondition("WakeOnLanEnabled",
                    localFilter.WakeOnLanEnabled.Value);
                conditions.Add(wakeOnLanEnabled);
            }

            if (localFilter.PushedToHost != null)
            {
                BoolCondition pushedToHost
                    = new BoolCondition("PushedToHost",
                    localFilter.PushedToHost.Value);
                conditions.Add(pushedToHost);
            }

            if (localFilter.HostID != null)
            {
                // The single host ID goes into a one-element array, since
                // NumericCollectionCondition takes a collection.
                NumericCollectionCondition hostIDCondition
                    = new NumericCollectionCondition("HostID",
                    new[] { localFilter.HostID.Value });
                conditions.Add(hostIDCondition);
            }

            if (localFilter.HostName != null)
            {
                // Host.Name is given in qualified form, unlike the other column names here.
                StringContainsCondition hostNameCondition
                    = new StringContainsCondition("Host.Name", localFilter.HostName);
                conditions.Add(hostNameCondition);
            }

            if (localFilter.State != null)
            {
                List<HostJobState> stateFlags
                    = localFilter.State.Value.GetUniqueFlags();
                NumericCollectionCondition stateCondition = new NumericCollectionCondition("State",
                                stateFlags.Cast<int>().ToArray());

                conditions.Add(stateCondition);
            }

            // Each time bound is independent: From adds ">=" and To adds "<=" on the same column.
            // Both together give an inclusive range, and either alone leaves the other end open.
            if (localFilter.AvailableTimeFrom != null)
            {
                DateTimeCondition availableTime = new DateTimeCondition("AvailableTime", localFilter.AvailableTimeFrom.Value, ">=");
                conditions.Add(availableTime);
            }

            if (localFilter.AvailableTimeTo != null)
            {
                DateTimeCondition availableTime = new DateTimeCondition("AvailableTime", localFilter.AvailableTimeTo.Value, "<=");
                conditions.Add(availableTime);
            }

            if (localFilter.CreationTimeFrom != null)
            {
                DateTimeCondition creationTime = new DateTimeCondition("CreationTime", localFilter.CreationTimeFrom.Value, ">=");
                conditions.Add(creationTime);
            }

            if (localFilter.CreationTimeTo != null)
            {
                DateTimeCondition creationTime = new DateTimeCondition("CreationTime", localFilter.CreationTimeTo.Value, "<=");
                conditions.Add(creationTime);
            }



            // Conditions follow the order in which the fields are checked; an all-null filter
            // passes an empty list.
            return CreateCondition(conditions);
        }
    }
}
