/*
 * Builds the query text used to list deployment sequences: an ordering clause from ordering
 * definitions, and a condition string from a filter. One shared instance serves all callers. The
 * condition method overrides a base hook and passes the conditions it gathers to the inherited
 * CreateCondition.
 */
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.DeploymentSequenceManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Velvenor.NetCim6.DataAccess
{
    internal class DeploymentSequenceListingHelper : ListingHelper
    {
        #region <<Singleton Implementation>>

        private static DeploymentSequenceListingHelper instance;

        private DeploymentSequenceListingHelper()
        {
        }

        public static DeploymentSequenceListingHelper Instance
        {
            get
            {
                // The instance is created on first access and reused on every later call.
                if (instance == null)
                {
                    instance = new DeploymentSequenceListingHelper();
                }
                return instance;
            }
        }

        #endregion

        #region << ListingHelper >>

        /// <summary>
        /// Each definition adds its property name, a space and its sort order, for example "Name
        /// Ascending". A null or empty sequence falls back to ordering by ID ascending.
        /// </summary>
        public string CreateOrderingString(IEnumerable<OrderDefinition<DeploymentSequencePropertyName>> orderDefinitions)
        {
            StringBuilder orderingString = new StringBuilder();
            if (orderDefinitions != null && orderDefinitions.Any())
            {
                foreach (var item in orderDefinitions)
                {
                    orderingString.Append(item.PropertyName.ToString());
                    orderingString.Append(" ");
                    orderingString.Append(item.SortOrder.ToString());
                    orderingString.Append(",");
                }
            }
            else
            {
                orderingString.Append(DeploymentSequencePropertyName.ID.ToString());
                orderingString.Append(" ");
                // The enum is appended as an object, so Append uses its ToString and the text
                // matches the explicit ToString calls above.
                orderingString.Append(SortOrder.Ascending);
            }

            // Each ordering term ends with a comma, so the last one is trimmed; two terms give
            // "Name Ascending,ID Descending" instead of ending in a comma. The default term adds no comma.
            return orderingString.ToString().TrimEnd(',');
        }

        /// <summary>
        /// Returns null when the filter is null or not a DeploymentSequenceFilter. Each filter
        /// property that has a value adds one condition and null ones are skipped, so a filter with
        /// nothing set passes an empty list.
        /// </summary>
        protected override string DoCreateConditionString(AbstractFilter filter)
        {
            DeploymentSequenceFilter deploymentSequenceFilter = filter as DeploymentSequenceFilter;
            if (deploymentSequenceFilter == null)
            {
                return null;
            }
            List<AbstractCondition> conditions = new List<AbstractCondition>();
            if (deploymentSequenceFilter.ID != null)
            {
                // A single ID is wrapped in a one-element array because NumericCollectionCondition
                // takes a collection of values.
                NumericCollectionCondition condition = new NumericCollectionCondition("DeploymentSequence.ID", new int[] { deploymentSequenceFilter.ID.Value });
                conditions.Add(condition);
            }
            if (deploymentSequenceFilter.Name != null)
            {
                // Name is matched with a string condition rather than the numeric collection form
                // used for the ID fields.
                StringContainsCondition condition = new StringContainsCondition("DeploymentSequence.Name", deploymentSequenceFilter.Name);
                conditions.Add(condition);
            }
            if (deploymentSequenceFilter.VirtualOSVersionID != null)
            {
                NumericCollectionCondition condition = new NumericCollectionCondition("DeploymentSequence.VirtualOSVersionID", new int[] { deploymentSequenceFilter.VirtualOSVersionID.Value });
                conditions.Add(condition);
            }
            if (deploymentSequenceFilter.DeploymentActionID != null)
            {
                // The action and host group conditions refer to ActionAssignment and
                // DeploymentSequenceAssignment columns, so the query that uses them must include
                // those sources.
                NumericCollectionCondition condition = new NumericCollectionCondition("ActionAssignment.ActionID", new int[] { deploymentSequenceFilter.DeploymentActionID.Value });
                conditions.Add(condition);
            }
            if (deploymentSequenceFilter.HostGroupID != null)
            {
                NumericCollectionCondition condition = new NumericCollectionCondition("DeploymentSequenceAssignment.HostGroupID", new int[] { deploymentSequenceFilter.HostGroupID.Value });
                conditions.Add(condition);
            }

            return CreateCondition(conditions);
        } 
        #endregion
    }
}
