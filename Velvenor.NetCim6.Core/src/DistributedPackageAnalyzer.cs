using Velvenor.NetCim6.DataAccess;
using System;

namespace Velvenor.NetCim6.Core
{
    internal class DistributedPackageAnalyzer
    {
        /// <summary>
        /// Checks if the given time lies outside the business hours of the host server.
        /// </summary>
        public bool IsInDistributionTimeFrame(TimeSpan now, BusinessTimeBlock? businessHours)
        {
            if (businessHours.HasValue)
            {
                // A start at or after the end means the block wraps past midnight, e.g.
                // 22:00–06:00 covers 23:00 and 05:00; both bounds are inclusive in either case.
                if (
                    (businessHours.Value.BusinessStartTime >= businessHours.Value.BusinessEndTime 
                        && (now >= businessHours.Value.BusinessStartTime || now <= businessHours.Value.BusinessEndTime))
                    || (businessHours.Value.BusinessStartTime < businessHours.Value.BusinessEndTime
                        && now >= businessHours.Value.BusinessStartTime && now <= businessHours.Value.BusinessEndTime))
                {
                    // Inside business hours, so no distribution; equal start and end counts as the
                    // whole day.
                    return false;
                }
            }
            else
            {
                // no configured business hours for the host server
                return true;
            }

            return true;
        }
    }
}
