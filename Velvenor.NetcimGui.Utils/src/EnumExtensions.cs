/*
 * Converts between the GUI's own enums and the backend NetCim6 enums in both directions, through
 * Convert extension methods that the compiler picks by argument type. Single-value conversions
 * either map case by case by name or cast the numeric value straight across, and the cast ones
 * give the right member only where both enums use the same numbers. The collection overloads fold
 * a list of selected values into one combined flag value and return null for a null or empty list.
 * Package distribution states instead pass through AddPackageDistributionStateState, which expands
 * each console state into one or more backend flags.
 */
using Velvenor.NetCim6.Common.HostJobManagement;
using Velvenor.NetCim6.Common.PackageManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Velvenor.NetcimGui.Utils
{
    public static class EnumExtensions
    {
        #region OS Archiecture
        /// <summary>
        /// None and any unlisted backend value both come back as Unknown, so this direction never
        /// throws.
        /// </summary>
        public static OsArchitectureEnum Convert(this Velvenor.NetCim6.Common.OSArchitecture architecture)
        {
            switch (architecture)
            {
                case NetCim6.Common.OSArchitecture.None: return OsArchitectureEnum.Unknown;
                case NetCim6.Common.OSArchitecture.x86: return OsArchitectureEnum.x86;
                case NetCim6.Common.OSArchitecture.x64: return OsArchitectureEnum.x64;
                default: return OsArchitectureEnum.Unknown;
            }
        }

        /// <summary>
        /// Only x86 and x64 map back; Unknown or any other value throws NotImplementedException, so
        /// callers must not pass Unknown.
        /// </summary>
        public static NetCim6.Common.OSArchitecture Convert(this OsArchitectureEnum architecture)
        {
            switch (architecture)
            {
                case OsArchitectureEnum.x86: return NetCim6.Common.OSArchitecture.x86;
                case OsArchitectureEnum.x64: return NetCim6.Common.OSArchitecture.x64;
                default: throw new NotImplementedException();
            }
        }

        #endregion

        #region OS Version
        /// <summary>
        /// Maps by name, not by number, so the result does not depend on either enum's numeric
        /// values; unlisted backend versions become Unknown.
        /// </summary>
        public static OsVersionEnum Convert(this Velvenor.NetCim6.Common.OSVersion version)
        {
            switch (version)
            {
                case NetCim6.Common.OSVersion.Win7: return OsVersionEnum.Win7;
                case NetCim6.Common.OSVersion.Win8: return OsVersionEnum.Win8;
                case NetCim6.Common.OSVersion.Win81: return OsVersionEnum.Win81;
                case NetCim6.Common.OSVersion.Win2008R2: return OsVersionEnum.Win2008R2;
                case NetCim6.Common.OSVersion.Win10:return OsVersionEnum.Win10;
                case NetCim6.Common.OSVersion.Win10Srv: return OsVersionEnum.Win10Srv;
                case NetCim6.Common.OSVersion.Win2012: return OsVersionEnum.Win2012;
                case NetCim6.Common.OSVersion.Win2012R2: return OsVersionEnum.Win2012R2;
                default: return OsVersionEnum.Unknown;
            }
        }

        /// <summary>
        /// Reverse of the mapping above; Unknown has no backend match and throws
        /// NotImplementedException.
        /// </summary>
        public static NetCim6.Common.OSVersion Convert(this OsVersionEnum version)
        {
            switch (version)
            {
                case OsVersionEnum.Win7: return NetCim6.Common.OSVersion.Win7;
                case OsVersionEnum.Win2008R2: return NetCim6.Common.OSVersion.Win2008R2;
                case OsVersionEnum.Win8: return NetCim6.Common.OSVersion.Win8;
                case OsVersionEnum.Win81: return NetCim6.Common.OSVersion.Win81;
                case OsVersionEnum.Win10: return NetCim6.Common.OSVersion.Win10;
                case OsVersionEnum.Win10Srv: return NetCim6.Common.OSVersion.Win10Srv;
                case OsVersionEnum.Win2012: return NetCim6.Common.OSVersion.Win2012;
                case OsVersionEnum.Win2012R2: return NetCim6.Common.OSVersion.Win2012R2;
                default: throw new NotImplementedException();
            }
        }
        #endregion

        #region Role
        public static RoleEnum Convert(this NetCim6.Common.Permission.Role role)
        {
            // A plain numeric cast, so combined role flags pass through as the same bits.
            return (RoleEnum)role;
        }

        public static NetCim6.Common.Permission.Role Convert(this RoleEnum role)
        {
            // Unauthorized, value 0, is refused with NotImplementedException; every other value,
            // including combinations such as Administrator | User = 3, is cast unchanged.
            if (role == RoleEnum.Unauthorized)
            {
                throw new NotImplementedException();
            }
            return (NetCim6.Common.Permission.Role)role;
        }

        #endregion

        #region State
        public static HostStateEnum Convert(this NetCim6.Common.HostManagement.HostState state)
        {
            // Numeric cast in both directions; HostStateEnum starts at Unknown = 1, so it names no
            // zero value.
            return (HostStateEnum)state;
        }

        public static NetCim6.Common.HostManagement.HostState Convert(this HostStateEnum state)
        {
            return (NetCim6.Common.HostManagement.HostState)state;
        }
        #endregion


        #region LogLevel
        public static LogLevelEnum Convert(this NetCim6.Common.LogManagement.LogLevel level)
        {
            // Numeric cast; console levels run from Debug = 1 up to Fatal = 16, with Unknown = 0.
            return (LogLevelEnum)level;
        }

        public static NetCim6.Common.LogManagement.LogLevel Convert(this LogLevelEnum levelEnum)
        {
            // Unknown is refused with NotImplementedException rather than cast to a zero level.
            if(levelEnum == LogLevelEnum.Unknown)
            {
                throw new NotImplementedException();
            }

            return (NetCim6.Common.LogManagement.LogLevel)levelEnum;
        }

        /// <summary>
        /// Combines the selected levels into one flag value by adding them, e.g. Info and Error
        /// give 2 + 8 = 10. A null or empty list, or one holding only Unknown, gives null. Unknown
        /// is 0, so next to other levels it adds nothing. The sum equals a bitwise OR only when
        /// each level appears once.
        /// </summary>
        public static NetCim6.Common.LogManagement.LogLevel? Convert(this IEnumerable<LogLevelEnum> levelEnum)
        {
            if(levelEnum == null || !levelEnum.Any() || levelEnum.Count() == 1 && levelEnum.Contains(LogLevelEnum.Unknown))
            {
                return null;
            }

            return (NetCim6.Common.LogManagement.LogLevel)levelEnum.Sum(l=>(int)l);
        }
        #endregion

        #region HostJobState
        /// <summary>
        /// Maps each named console job state to the backend one; Unknown or any other value throws
        /// ArgumentException.
        /// </summary>
        public static HostJobState Convert(this HostJobStateEnum state)
        {
            switch(state)
            {
                case HostJobStateEnum.Canceled: return HostJobState.Canceled;
                case HostJobStateEnum.Failed: return HostJobState.Failed;
                case HostJobStateEnum.Pending: return HostJobState.Pending;
                case HostJobStateEnum.Running: return HostJobState.Running;
                case HostJobStateEnum.Succeeded: return HostJobState.Succeeded;
                default: throw new ArgumentException("HostJobState->HostJobStateEnum went wrong");
            }
        }

        /// <summary>
        /// Unlisted backend states fall back to Unknown instead of throwing, unlike the reverse
        /// direction.
        /// </summary>
        public static HostJobStateEnum Convert(this HostJobState state)
        {
            switch (state)
            {
                case HostJobState.Canceled: return HostJobStateEnum.Canceled;
                case HostJobState.Failed: return HostJobStateEnum.Failed;
                case HostJobState.Pending: return HostJobStateEnum.Pending;
                case HostJobState.Running: return HostJobStateEnum.Running;
                case HostJobState.Succeeded: return HostJobStateEnum.Succeeded;
                default: return HostJobStateEnum.Unknown;
            }
        }

        /// <summary>
        /// Adds the selected states into one backend value, e.g. Pending and Failed give 1 + 8 = 9
        /// cast to HostJobState. Null, empty or only-Unknown input gives null, and Unknown (0) adds
        /// nothing when mixed with others.
        /// </summary>
        public static HostJobState? Convert(this IEnumerable<HostJobStateEnum> stateEnum)
        {
            if (stateEnum == null || !stateEnum.Any() || stateEnum.Count()==1 && stateEnum.Contains(HostJobStateEnum.Unknown))
            {
                return null;
            }

            return (HostJobState)stateEnum.Sum(l => (int)l);
        }
        #endregion

        #region PackageState
        public static PackageSummaryStateEnum Convert(this PackageDistributionSummaryState state)
        {
            // Numeric casts in both directions for the summary state.
            return (PackageSummaryStateEnum)state;
        }

        public static PackageDistributionSummaryState Convert(this PackageSummaryStateEnum stateEnum)
        {
            return (PackageDistributionSummaryState)stateEnum;
        }

        /// <summary>
        /// Adds the selected summary states, e.g. Distributing and Failed give 2 + 8 = 10. There is
        /// no Unknown check here, so a list holding only Unknown yields a value of 0 rather than
        /// null.
        /// </summary>
        public static PackageDistributionSummaryState? Convert(this IEnumerable<PackageSummaryStateEnum> stateEnum)
        {
            if (stateEnum == null || !stateEnum.Any())
            {
                return null;
            }

            return (PackageDistributionSummaryState)stateEnum.Sum(s => (int)s);
        }
        #endregion

        #region PackageDistributionState
        /// <summary>
        /// Several backend states fold into one console state. For example, DistributingForced
        /// shows as Distributing. Unlisted states become Unknown.
        /// </summary>
        public static PackageStateEnum Convert(this PackageDistributionState state)
        {
            var states = PackageStateEnum.Unknown;
            switch(state)
            {
                case PackageDistributionState.Allocated: states = PackageStateEnum.Planned; break;
                // Sequenced and Forced fall through to one result, as do Distributing and
                // DistributingForced below; the mapping is many-to-one, so the console state alone
                // cannot tell them apart.
                case PackageDistributionState.Sequenced:
                case PackageDistributionState.Forced: states = PackageStateEnum.WaitingDistribute; break;
                case PackageDistributionState.Distributing:
                case PackageDistributionState.DistributingForced: states = PackageStateEnum.Distributing; break;
                case PackageDistributionState.Distributed: states = PackageStateEnum.Distributed; break;
                case PackageDistributionState.Failed: states = PackageStateEnum.Failed; break;
                case PackageDistributionState.Canceled: states = PackageStateEnum.Canceled; break;
                default: break;
            }

            return states;
        }

        /// <summary>
        /// Expands each console state to every backend state it covers, e.g. WaitingDistribute
        /// becomes Sequenced | Forced. Unknown adds nothing, so a list of
        /// only Unknown yields null.
        /// </summary>
        public static PackageDistributionState? Convert(this IEnumerable<PackageStateEnum> stateEnum)
        {
            if (stateEnum == null || !stateEnum.Any())
            {
                return null;
            }

            PackageDistributionState? state = null;
            // The lambda reassigns the captured state on each pass; item order does not matter
            // because every step only adds bits, so Planned and Distributed give Allocated |
            // Distributed either way.
            stateEnum.ToList().ForEach(x => 
            {
                switch(x)
                {
                    case PackageStateEnum.Planned: state = AddPackageDistributionStateState(state, PackageDistributionState.Allocated);break;
                    case PackageStateEnum.WaitingDistribute: state = AddPackageDistributionStateState(state, PackageDistributionState.Sequenced | PackageDistributionState.Forced); break;
                    case PackageStateEnum.Distributing: state = AddPackageDistributionStateState(state, PackageDistributionState.Distributing | PackageDistributionState.DistributingForced); break;
                    case PackageStateEnum.Distributed: state = AddPackageDistributionStateState(state, PackageDistributionState.Distributed); break;
                    case PackageStateEnum.Failed: state = AddPackageDistributionStateState(state, PackageDistributionState.Failed); break;
                    case PackageStateEnum.Canceled: state = AddPackageDistributionStateState(state, PackageDistributionState.Canceled); break;
                    default: break;
                }
            });
            return state;
        }

        /// <summary>
        /// Merges addState into the running value. A null running value is replaced by addState
        /// outright. HasFlag is true only when every bit of addState is already set, and then the
        /// value comes back unchanged; for example, with only Sequenced set, adding Sequenced |
        /// Forced is not fully present, so the result becomes Sequenced | Forced.
        /// </summary>
        private static PackageDistributionState AddPackageDistributionStateState(PackageDistributionState? currentState, PackageDistributionState addState)
        {
            if(!currentState.HasValue)
            {
                return addState;
            }
            else if(!currentState.Value.HasFlag(addState))
            {
                return currentState.Value | addState;
            }
            else
            {
                return currentState.Value;
            }
        }

        #endregion

        #region PackageEntityType

        public static PackageEntityTypeEnum Convert(this EntityType entityType)
        {
            // Numeric cast, so it gives the matching member only where EntityType uses the same
            // numbers.
            return (PackageEntityTypeEnum)entityType;
        }

        /// <summary>
        /// Adds the selected entity types, e.g. VirtualOS and BootImage give 2 + 16 = 18; Empty,
        /// being 0, adds nothing. Null or empty input gives null.
        /// </summary>
        public static EntityType? Convert(this IEnumerable<PackageEntityTypeEnum> entityTypeEnum)
        {
            if (entityTypeEnum == null || !entityTypeEnum.Any())
            {
                return null;
            }

            return (EntityType)entityTypeEnum.Sum(s => (int)s);
        }


        #endregion

        #region HostGroupState
        public static HostGroupStateEnum Convert(this NetCim6.Common.HostGroupManagement.HostGroupState state)
        {
            // Numeric casts in both directions; console values are 1, 2, 4 and 8.
            return (HostGroupStateEnum)state;
        }

        public static NetCim6.Common.HostGroupManagement.HostGroupState Convert(this HostGroupStateEnum stateEnum)
        {
            return (NetCim6.Common.HostGroupManagement.HostGroupState)stateEnum;
        }

        /// <summary>
        /// Adds the selected group states, e.g. InProgress and Failed give 2 + 4 = 6; no member is
        /// 0 here, so every item adds bits. Null or empty input gives null.
        /// </summary>
        public static NetCim6.Common.HostGroupManagement.HostGroupState? Convert(this IEnumerable<HostGroupStateEnum> stateEnum)
        {
            if (stateEnum == null || !stateEnum.Any())
            {
                return null;
            }

            return (NetCim6.Common.HostGroupManagement.HostGroupState)stateEnum.Sum(s => (int)s);
        }
        #endregion
    }
}
