/*
 * Builds the ordering and filtering fragments used when listing log entries. CreateOrderingString
 * joins order definitions into a comma-separated list of property name and sort direction. The
 * DoCreateConditionString override maps each set field of a LogEntryFilter to a condition object,
 * collects them in a list and passes that list to the inherited CreateCondition. One instance is
 * created the first time Instance is read and is reused after that; it keeps no other state.
 */
using System.Collections.Generic;
using System.Linq;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.LogManagement;

namespace Velvenor.NetCim6.DataAccess
{
	/// <summary>
	/// Lista oldal miatt kiegészítő util class. A számolásokat végzi.
	/// </summary>
	internal class LogListingHelper : ListingHelper
	{
		/// <summary>
		/// Holds the single shared instance; it stays null until Instance is first read.
		/// </summary>
		private static LogListingHelper instance;
		#region Constructor

		/// <summary>
		/// Konstruktor függvény
		/// </summary>
		private LogListingHelper() { }

        /// <summary>
        /// Singletonná tétel miatt.
        /// </summary>
        public static LogListingHelper Instance
        {
            get
            {
                // The instance is created on the first read, and every later read returns the same
                // object.
                if (instance == null)
                {
                    instance = new LogListingHelper();
                }
                return instance;
            }
        }

		#endregion

		#region Public methods

		/// <summary>
		/// A rendezések alapján, felépíti a lekérdezéshez szükséges order by részt
		/// </summary>
		/// <param name="orderDefinitions">Rendezési leírók</param>
		public string CreateOrderingString(IEnumerable<OrderDefinition<LogEntryPropertyName>> orderDefinitions)
		{
			var result = new System.Text.StringBuilder();
			// Null or empty input falls back to ordering by ID ascending, so the result is never
			// empty.
			if (orderDefinitions != null && orderDefinitions.Any())
			{
				foreach (var actOrderDef in orderDefinitions)
				{
					result.Append(actOrderDef.PropertyName.ToString());
					result.Append(" ");
					result.Append(actOrderDef.SortOrder.ToString());				
					// Each entry ends with a comma, so two definitions give "A Ascending,B
					// Descending," before the trim below.
					result.Append(",");
				}
			}
			else
			{
				result.Append(LogEntryPropertyName.ID.ToString());
				result.Append(" ");
				result.Append(SortOrder.Ascending.ToString());
			}
			// Removes the trailing comma left by the loop; the fallback branch has none to remove.
			return result.ToString().TrimEnd(new char[] { ',' });
		}

		#endregion

		#region Protected methods

		/// <summary>
		/// A szűrő alapján felépíti a lekérdezéshez szükséges feltételt.
		/// </summary>
		/// <param name="filter">A szűrési paramétereket tartalmazó osztály.</param>
		protected override string DoCreateConditionString(AbstractFilter filter)
		{
			// A null filter, or one of any other type, yields null instead of a condition string.
			var actFilter = filter as LogEntryFilter;
			if (actFilter == null)
			{
				return null;
			}
			var conditions = new List<AbstractCondition>();

			if (actFilter.ID.HasValue)
			{
				var cond = new NumericCollectionCondition("ID", new[] { actFilter.ID.Value });
				conditions.Add(cond);
			}
            
			// Both time bounds are inclusive, and setting both gives a closed range on LogTime.
			if (actFilter.LogTimeFrom.HasValue)
			{
				var cond = new DateTimeCondition("LogTime", actFilter.LogTimeFrom.Value, ">=");
				conditions.Add(cond);
			}

			if (actFilter.LogTimeTo.HasValue)
			{
				var cond = new DateTimeCondition("LogTime", actFilter.LogTimeTo.Value, "<=");
				conditions.Add(cond);
			}
	
			// A text field is skipped only when it is null, so an empty string still adds a
			// condition.
			if (actFilter.SystemName != null)
			{
				var cond = new StringContainsCondition("SystemName", actFilter.SystemName);
				conditions.Add(cond);
			}	
			if (actFilter.LogLevel.HasValue)
			{
				// The flag value is split into its separate flags, and each is cast to int, so one
				// condition covers every selected level.
				var levels = actFilter.LogLevel.Value.GetUniqueFlags();
				var cond = new NumericCollectionCondition("LogLevel", levels.Cast<int>().ToArray());
				conditions.Add(cond);
			}

			if (actFilter.Application != null)
			{
				var cond = new StringContainsCondition("Application", actFilter.Application);
				conditions.Add(cond);
			}
	
			if (actFilter.Logger != null)
			{
				var cond = new StringContainsCondition("Logger", actFilter.Logger);
				conditions.Add(cond);
			}

            // This set condition on Logger is added alongside the contains condition above when
            // both are given; an empty list adds nothing.
            if (actFilter.Loggers != null && actFilter.Loggers.Any())
            {
                var cond = new StringCollectionCondition("Logger", actFilter.Loggers.ToArray());
                conditions.Add(cond);
            }

			if (actFilter.Message != null)
			{
				var cond = new StringContainsCondition("Message", actFilter.Message);
				conditions.Add(cond);
			}
	
			if (actFilter.Exception != null)
			{
				var cond = new StringContainsCondition("Exception", actFilter.Exception);
				conditions.Add(cond);
			}
	
			if (actFilter.UserName != null)
			{
				var cond = new StringContainsCondition("UserName", actFilter.UserName);
				conditions.Add(cond);
			}
			// If no field is set, an empty list is passed on and the inherited CreateCondition
			// decides the result.
			return CreateCondition(conditions);
		}

		#endregion
	}
}
