using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// Enum helpers for values read from the database.
    /// </summary>
    static class EnumExtension
    {
        #region Public Methods
        /// <summary>
        /// Obtains contents of an enumerated type as a List
        /// </summary>
        /// <typeparam name="T">Enumerated type</typeparam>
        /// <param name="flags">Enumerated type instance</param>
        /// <returns>List of values</returns>
        public static List<T> GetUniqueFlags<T>(this T flags) where T : IComparable, IFormattable, IConvertible
        {
            // The generic constraint cannot require an enum, so this is checked at run time.
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("T must be an enumeration type");
            }

            List<T> flagsList = new List<T>();
            // Tracks the smallest power of two not below the current value; this assumes GetValues
            // returns values in ascending order.
            ulong lastBit = (ulong)1;

            foreach (T value in Enum.GetValues(flags.GetType()).Cast<T>())
            {
                ulong intValue = Convert.ToUInt64(value);

                while (lastBit < intValue)
                {
                    lastBit = lastBit << 1;
                }

                // Only single-bit members set in flags are returned; for flags 5 with members 1,
                // 2, 4 and 5, the result is 1 and 4, while 5 is skipped as a combination.
                if (lastBit == intValue && (Convert.ToUInt64(flags) & intValue) == intValue)
                {
                    flagsList.Add(value);
                }
            }

            return flagsList;
        }

        /// <summary>
        /// Gets the <see cref="PackageDistributionSummaryState"/> according to passed integer value (from DB).
        /// </summary>
        /// <param name="stateValue">Package distribution state value.</param>
        /// <returns>Package distribution state.</returns>
        public static Common.PackageManagement.PackageDistributionSummaryState GetPackageDistributionSummaryState(this int? stateValue)
        {
            if (!stateValue.HasValue)
            {
                // A null column means no distribution state has been recorded.
                return Common.PackageManagement.PackageDistributionSummaryState.None;
            }
            // Cast without a check; numbers outside the enum become unnamed values.
            return (Common.PackageManagement.PackageDistributionSummaryState)stateValue.Value;
        }

        #endregion
    }
}
