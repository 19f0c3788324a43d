/*
 * Builds the ordering text and the filter condition for config entry listings through one shared
 * instance. The ordering string pairs each definition's property name with its sort direction,
 * separated by commas, and defaults to ID ascending. The condition override only checks the
 * filter's type and then passes an empty condition list to the inherited CreateCondition.
 */
using System.Text;
using Velvenor.NetCim6.Common;

namespace Velvenor.NetCim6.DataAccess
{
	using System.Collections.Generic;
	using System.Linq;
	using Common.ConfigManagement;
	using System;

	
	/// <summary>
	/// Segédosztály adatlisták rendezéséhez és szűréséhez
	/// </summary>
	internal class ConfigEntryListingHelper : ListingHelper
	{
        /// <summary>
        /// Shared instance, created on the first read of Instance and reused on every later read.
        /// </summary>
        private static ConfigEntryListingHelper instance;

		private ConfigEntryListingHelper() { }

        /// <summary>
        /// Singleton példány
        /// </summary>
        public static ConfigEntryListingHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ConfigEntryListingHelper();
                }

                return instance;
            }
        }


		/// <summary>
		/// One definition gives "X Descending" and several are joined by commas once the trailing
		/// comma is trimmed. Null or empty input gives "ID Ascending".
		/// </summary>
		public string CreateOrderingString(IEnumerable<OrderDefinition<ConfigEntryPropertyName>> orderDefinitions)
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
				builder.Append(" ");
				builder.Append(SortOrder.Ascending.ToString());
			}
			
			return builder.ToString().TrimEnd(new []{','});
		}
		

		/// <summary>
		/// Szűréséhez feltétel összeállítása kollekcióból
		/// </summary>
		/// <param name="filter">szűrő</param>
		/// <returns>összeállított feltétel</returns>
		protected override string DoCreateConditionString(AbstractFilter filter)
		{
			// A null filter or one that is not a ConfigEntryFilter returns null.
			ConfigEntryFilter configEntryFilter = filter as ConfigEntryFilter;

			if (configEntryFilter == null)
			{
				return null;
			}

            // No filter property is read, so every ConfigEntryFilter leads to the same call with
            // an empty list.
            var conditions = new List<AbstractCondition>();

            return CreateCondition(conditions);
		}
	}
}
