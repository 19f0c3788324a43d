/*
 * Builds the ordering text and the filter condition for host group broadcast address listings
 * through one shared instance. The ordering string lists each definition's property and direction,
 * separated by commas. The condition override collects up to three conditions from a
 * HostGroupBroadcastAddressFilter: the host group ID set, Enabled and UserDefined. It then passes
 * them to the inherited CreateCondition.
 */
using System.Text;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HostGroupManagement;

namespace Velvenor.NetCim6.DataAccess
{
	using System.Collections.Generic;
	using System.Linq;
	using System;

	
	/// <summary>
	/// Segédosztály adatlisták rendezéséhez és szűréséhez
	/// </summary>
	internal class HostGroupBroadcastAddressListingHelper : ListingHelper
	{
        /// <summary>
        /// Shared instance, created on the first read of Instance and reused on every later read.
        /// </summary>
        private static HostGroupBroadcastAddressListingHelper instance;

		private HostGroupBroadcastAddressListingHelper() { }

        /// <summary>
        /// Singleton példány
        /// </summary>
        public static HostGroupBroadcastAddressListingHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new HostGroupBroadcastAddressListingHelper();
                }

                return instance;
            }
        }


		/// <summary>
		/// With null or empty input this helper returns the bare "ID" with no direction word after
		/// it.
		/// </summary>
		public string CreateOrderingString(IEnumerable<OrderDefinition<HostGroupBroadcastAddressPropertyName>> orderDefinitions)
		{
            StringBuilder builder = new StringBuilder();
			
			if(orderDefinitions != null && orderDefinitions.Any())
			{
				foreach(var orderDefinition in orderDefinitions)
				{
					//mezőnevek kigyűjtése
					builder.Append(orderDefinition.PropertyName.ToString());
					//szóköz
					builder.Append(" ");
                    //rendezési sorrend
					builder.Append(orderDefinition.SortOrder.ToString());
					//szeparáló
					builder.Append(",");
				}
			}
			else
			{
				//csak azonosítóval tér vissza
				builder.Append("ID");
			}
			
			// TrimEnd removes the comma appended after the last definition.
			return builder.ToString().TrimEnd(new []{','});
		}
		

		/// <summary>
		/// Szűréséhez feltétel összeállítása kollekcióból
		/// </summary>
		/// <param name="filter">szűrő</param>
		/// <returns>összeállított feltétel</returns>
		protected override string DoCreateConditionString(AbstractFilter filter)
		{
            var conditions = new List<AbstractCondition>();

            // A null filter or one of another type returns null before any condition is added.
            HostGroupBroadcastAddressFilter filterItem = filter as HostGroupBroadcastAddressFilter;

            if (filterItem == null)
            {
                return null;
            }

            // A null or empty ID collection adds nothing and so does not restrict. IDs {3, 7}
            // become one NumericCollectionCondition on HostGroupID holding the array [3, 7].
            if (filterItem.HostGroupIDs != null && filterItem.HostGroupIDs.Any())
            {
                NumericCollectionCondition addressIdCondition = new NumericCollectionCondition("HostGroupID", filterItem.HostGroupIDs.ToArray());
                conditions.Add(addressIdCondition);
            }

            // Each nullable flag adds a condition only when set. With Enabled true and UserDefined
            // null, only the Enabled flag contributes.
            if (filterItem.Enabled != null)
            {
                BoolCondition enabledCondition = new BoolCondition("Enabled", filterItem.Enabled.Value);
                conditions.Add(enabledCondition);
            }

            if (filterItem.UserDefined != null)
            {
                BoolCondition userDefinedCondition = new BoolCondition("UserDefined", filterItem.UserDefined.Value);
                conditions.Add(userDefinedCondition);
            }

			// Conditions reach CreateCondition in the order they were added: host group IDs, then
			// Enabled, then UserDefined.
			return CreateCondition(conditions);
		}
	}
}
