/*
 * Supplies the ordering and condition strings for host listings. CreateOrderingString renders
 * order definitions as comma-separated "property direction" pairs, with ID descending as the
 * default. The DoCreateConditionString override reads a HostFilter, adds one condition for each
 * criterion that is present and passes the list to the inherited CreateCondition. Callers reach
 * both through the singleton Instance, which holds no per-call data.
 */
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HostManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Velvenor.NetCim6.DataAccess
{
    internal class HostListingHelper : ListingHelper
    {
        #region singleton
        private static HostListingHelper instance;

        private HostListingHelper()
        {
        }

        public static HostListingHelper Instance
        {
            get
            {
                // The object is made on first access and reused afterwards; the private
                // constructor leaves Instance as its only source.
                if (instance == null)
                {
                    instance = new HostListingHelper();
                }

                return instance;
            }
        }
        #endregion

        public string CreateOrderingString(IEnumerable<OrderDefinition<HostPropertyName>> orderDefinitions)
        {
            StringBuilder orderString = new StringBuilder();

            // Each definition contributes "Property Direction," and the final comma is trimmed, so
            // P Ascending and Q Descending give "P Ascending,Q Descending". A null or empty
            // sequence gives ID with the text of SortOrder.Descending.
            if (orderDefinitions != null && orderDefinitions.Any())
            {
                foreach (OrderDefinition<HostPropertyName> orderDefinition in orderDefinitions)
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
            // A null filter or one of another type gives null, not an empty condition.
            HostFilter localFilter = filter as HostFilter;
            if (localFilter == null)
            {
                return null;
            }

            List<AbstractCondition> conditions = new List<AbstractCondition>();

            // Each ID list must be non-null and non-empty to count. An empty list adds no
            // condition, so it means no restriction rather than matching no hosts.
            if (localFilter.HostGroupIDs != null && localFilter.HostGroupIDs.Any())
            {
                NumericCollectionCondition hardwareTypeIDCondition =
                    new NumericCollectionCondition("HostGroupID", localFilter.HostGroupIDs.ToArray());
                conditions.Add(hardwareTypeIDCondition);
            }

            if (localFilter.IDs != null && localFilter.IDs.Any())
            {
                NumericCollectionCondition hardwareTypeIDCondition =
                    new NumericCollectionCondition("ID", localFilter.IDs.ToArray());
                conditions.Add(hardwareTypeIDCondition);
            }

            if (localFilter.HardwareTypeIDs != null && localFilter.HardwareTypeIDs.Any())
            {
                NumericCollectionCondition hardwareTypeIDCondition =
                    new NumericCollectionCondition("HardwareTypeID", localFilter.HardwareTypeIDs.ToArray());
                conditions.Add(hardwareTypeIDCondition);
            }

            // A null ConfigChanged skips the check; true or false each become a BoolCondition.
            if (localFilter.ConfigChanged != null)
            {
                BoolCondition configChanged = new BoolCondition("ConfigChanged", localFilter.ConfigChanged.Value);
                conditions.Add(configChanged);
            }

            // Name, BiosGuid, HostGroupName and HardwareTypeName are substring matches, each added
            // only when the field is not null.
            if (localFilter.Name != null)
            {
                StringContainsCondition nameCondition =
                    new StringContainsCondition("Name", localFilter.Name);
                conditions.Add(nameCondition);
            }

            if (localFilter.BiosGuid != null)
            {
                StringContainsCondition biosGuidCondition =
                    new StringContainsCondition("BiosGuid", localFilter.BiosGuid);
                conditions.Add(biosGuidCondition);
            }

            if (localFilter.HostGroupName != null)
            {
                StringContainsCondition hostGroupNameCondition =
                    new StringContainsCondition("HostGroupName", localFilter.HostGroupName);
                conditions.Add(hostGroupNameCondition);
            }

            if (localFilter.HardwareTypeName != null)
            {
                StringContainsCondition hardwareTypeNameCondition =
                    new StringContainsCondition("HardwareTypeName", localFilter.HardwareTypeName);
                conditions.Add(hardwareTypeNameCondition);
            }


            if (localFilter.State != null)
            {
                // The State value is expanded with GetUniqueFlags and each flag is cast to int,
                // giving the set of values the State column is compared with.
                List<HostState> stateFlags
                            = localFilter.State.Value.GetUniqueFlags();
                NumericCollectionCondition stateCondition = new NumericCollectionCondition("State",
                                stateFlags.Cast<int>().ToArray());

                conditions.Add(stateCondition);
            }



            // Only criteria that were present reach CreateCondition, in the order they are checked
            // above.
            return CreateCondition(conditions);
        }

    }
}
