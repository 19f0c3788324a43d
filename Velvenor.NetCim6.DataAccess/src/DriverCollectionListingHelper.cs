/*
 * Turns a driver collection listing request into the two strings a listing query needs: an
 * ordering string and a condition string. The ordering string is built from order definitions, or
 * defaults to ID ascending when none are given. The condition string has one condition per filter
 * property that is set, and the list is passed to the inherited CreateCondition. The helper is
 * reached through the lazily created Instance property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.DriverCollectionManagement;
using Velvenor.NetCim6.Common.PackageManagement;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// DriverCollection ListingService utility
    /// </summary>
    internal class DriverCollectionListingHelper : ListingHelper
    {
        private DriverCollectionListingHelper()
        {
        }

        /// <summary>
        /// Holds the shared helper; stays null until Instance is first read.
        /// </summary>
        private static DriverCollectionListingHelper instance;

        /// <summary>
        /// Creates the helper on the first read and returns that same object on every later read.
        /// </summary>
        public static DriverCollectionListingHelper Instance
        {
            get 
            {
                if (instance == null)
                {
                    instance = new DriverCollectionListingHelper();
                }
                return instance;
            }
        }

        /// <summary>
        /// Constructs the ordering string for the orderColumns procedure parameter
        /// </summary>
        public string CreateOrderingString(IEnumerable<OrderDefinition<DriverCollectionPropertyName>> orderDefinitions)
        {
            StringBuilder orderByString = new StringBuilder();

            // A null or empty sequence falls through to the default ordering. Otherwise each
            // definition appends "name order," so the pair (Name, Ascending), (ID, Descending)
            // builds "Name Ascending,ID Descending," before the trim.
            if (orderDefinitions != null && orderDefinitions.Any())
            {
                foreach (OrderDefinition<DriverCollectionPropertyName> orderDefinition in orderDefinitions)
                {
                    orderByString.Append(orderDefinition.PropertyName.ToString());
                    orderByString.Append(" ");
                    orderByString.Append(orderDefinition.SortOrder.ToString());
                    orderByString.Append(",");
                }
            }
            else
            {
                // The default gives "ID Ascending". SortOrder.Ascending is appended as an object,
                // so its ToString text is used.
                orderByString.Append(DriverCollectionPropertyName.ID.ToString());
                orderByString.Append(" ");
                orderByString.Append(SortOrder.Ascending);
            }
            // Strips the trailing comma left by the loop. The default branch has no comma, so it
            // returns unchanged.
            return orderByString.ToString().TrimEnd(',');
        }

        /// <summary>
        /// Constructs the condition string from the values set on a DriverCollectionFilter
        /// </summary>
        protected override string DoCreateConditionString(AbstractFilter filter)
        {
            // The as cast yields null both for a null filter and for any other filter type, and
            // both return null with no conditions built.
            DriverCollectionFilter driverCollectionFilter = filter as DriverCollectionFilter;

            if (driverCollectionFilter == null)
            {
                return null;
            }

            List<AbstractCondition> conditions = new List<AbstractCondition>();

            // Each filter property left null adds nothing; each one that is set adds one
            // condition, in the order written here.
            if (driverCollectionFilter.ID != null)
            {
                // A single ID still goes through a collection condition, wrapped as a one-element
                // array.
                NumericCollectionCondition idCondition = new NumericCollectionCondition("DriverCollection.ID", new int[] { driverCollectionFilter.ID.Value });

                conditions.Add(idCondition);
            }

            if (driverCollectionFilter.OSArchitecture != null)
            {
                // GetUniqueFlags is applied to the flag value, and its results are cast to int, so
                // one condition can list several architecture values.
                List<OSArchitecture> osArchitectures = driverCollectionFilter.OSArchitecture.Value.GetUniqueFlags().ToList();

                NumericCollectionCondition osArchitectureCondition = new NumericCollectionCondition("DriverCollection.OSArchitecture", osArchitectures.Cast<int>().ToArray());

                conditions.Add(osArchitectureCondition);
            }

            if (driverCollectionFilter.OSVersion != null)
            {
                List<OSVersion> osVersions = driverCollectionFilter.OSVersion.Value.GetUniqueFlags().ToList();

                NumericCollectionCondition osVersionCondition = new NumericCollectionCondition("DriverCollection.OSVersion", osVersions.Cast<int>().ToArray());

                conditions.Add(osVersionCondition);
            }

            if (driverCollectionFilter.HardwareTypeID != null)
            {
                NumericCollectionCondition hardwareTypeIDCondition = new NumericCollectionCondition("DriverCollection.HardwareTypeID", new int[] { driverCollectionFilter.HardwareTypeID.Value });

                conditions.Add(hardwareTypeIDCondition);
            }

            // The name match is a contains match on a column qualified with HardwareType rather
            // than DriverCollection.
            if (driverCollectionFilter.HardwareTypeName != null)
            {
                StringContainsCondition hardwareTypeNameCondition = new StringContainsCondition("HardwareType.Name", driverCollectionFilter.HardwareTypeName);

                conditions.Add(hardwareTypeNameCondition);
            }

            if (driverCollectionFilter.PackageDistributionState != null)
            {
                List<PackageDistributionSummaryState> packageDistributionStates = driverCollectionFilter.PackageDistributionState.Value.GetUniqueFlags().ToList();

                NumericCollectionCondition driverCollectionPackageDistributionStateCondition = new NumericCollectionCondition("DriverCollection.PackageDistributionState", packageDistributionStates.Cast<int>().ToArray());

                conditions.Add(driverCollectionPackageDistributionStateCondition);
            }

            // Hands the collected conditions, possibly none, to the base class to be combined into
            // the returned string.
            return CreateCondition(conditions);
        }

    }
}
