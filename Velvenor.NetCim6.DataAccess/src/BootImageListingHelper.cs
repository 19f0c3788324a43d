/*
 * Builds the ordering text and the filter condition for boot image listings through one shared
 * instance. CreateOrderingString turns order definitions into comma-separated "property direction"
 * pairs. When there are none, it falls back to ID ascending. DoCreateConditionString overrides the
 * base class hook: it maps a BootImageFilter to a list of conditions and hands that list to the
 * inherited CreateCondition.
 */
using System.Text;
using Velvenor.NetCim6.Common;

namespace Velvenor.NetCim6.DataAccess
{
	using System.Collections.Generic;
	using System.Linq;
	using Common.BootImageManagement;
	using System;


	/// <summary>
	/// Segédosztály adatlisták rendezéséhez és szűréséhez
	/// </summary>
	internal class BootImageListingHelper : ListingHelper
	{
		/// <summary>
		/// Shared instance, created on the first read of Instance and returned on every later read.
		/// </summary>
		private static BootImageListingHelper instance;

		private BootImageListingHelper() { }

		/// <summary>
		/// Singleton példány
		/// </summary>
		public static BootImageListingHelper Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new BootImageListingHelper();
				}
			
				return instance;
			}
		}
        

        /// <summary>
        /// Each definition appends its property name, a space, its sort order and a comma, so two
        /// definitions give "P1 Ascending,P2 Descending," before trimming. Null or empty input
        /// yields "ID Ascending".
        /// </summary>
        public string CreateOrderingString(IEnumerable<OrderDefinition<BootImagePropertyName>> orderDefinitions)
        {
            StringBuilder builder = new StringBuilder();

            if (orderDefinitions != null && orderDefinitions.Any())
            {
                foreach (var orderDefinition in orderDefinitions)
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

            // TrimEnd strips the comma left by the last loop pass; the fallback branch leaves no
            // comma to strip.
            return builder.ToString().TrimEnd(new[] { ',' });
        }

        /// <summary>
		/// Szűréséhez feltétel összeállítása kollekcióból
		/// </summary>
		/// <param name="filter">szűrő</param>
		/// <returns>összeállított feltétel</returns>
		protected override string DoCreateConditionString(AbstractFilter filter)
		{
			// The as-cast yields null both for a null filter and for a filter of another type, and
			// either case returns null without building a condition.
			BootImageFilter bootImageFilter = filter as BootImageFilter;

			if (bootImageFilter == null)
			{
				return null;
			}

			var conditions = new List<AbstractCondition>();

			// IsDefault is nullable, and only a set value adds a condition, so null places no
			// restriction on that column.
			if (bootImageFilter.IsDefault != null)
			{
                BoolCondition isDefaultCondition = new BoolCondition("IsDefault", bootImageFilter.IsDefault.Value);
				conditions.Add(isDefaultCondition);
			}

			return CreateCondition(conditions);
		}
	}
}
