/*
 * Checks requests against hardware types before storage is touched. Public methods run private
 * checks in order: ID format and attribute self-validation first, then existence and
 * name-uniqueness lookups through the hardware type reader, and for deletion, host and driver
 * collection usage checks. The first failing check throws a NetCimBusinessException keyed by the
 * rule, carrying the offending values, and the checks after it are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.DriverCollectionManagement;
using Velvenor.NetCim6.Common.HardwareTypeManagement;
using Velvenor.NetCim6.DataAccess;

namespace Velvenor.NetCim6.Core.HardwareTypeManagement
{
    internal class HardwareTypeValidation : IHardwareTypeValidation
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IHardwareTypeReader hardwareTypeReader;
        private readonly IDriverCollectionReader driverCollectionReader;


        public HardwareTypeValidation(IHardwareTypeReader hardwareTypeReader, IDriverCollectionReader driverCollectionReader)
        {
            if (hardwareTypeReader == null) throw new ArgumentNullException("hardwareTypeReader");
            if (driverCollectionReader == null) throw new ArgumentNullException("driverCollectionReader");

            this.hardwareTypeReader = hardwareTypeReader;
            this.driverCollectionReader = driverCollectionReader;
        }

        public void ValidateGetHardwareType(int id)
        {
            // A single ID goes to the params-array checks as a one-element array.
            CheckValidIDs(id);
            CheckIDExists(id);
        }

        public void ValidateAddHardwareType(HardwareTypeAttributes attributes)
        {
            CheckValidAttributes(attributes);
            CheckAttributes(attributes);
        }

        public void ValidateUpdateHardwareType(int id, HardwareTypeAttributes attributes)
        {
            CheckValidIDs(id);
            CheckValidAttributes(attributes);

            // Existence is checked only after the ID and attributes pass the in-memory checks.
            CheckIDExists(id);
            // Excluding this ID lets a hardware type keep its own name on update.
            CheckAttributes(attributes, id);
        }

        public void ValidateDeleteHardwareTypes(IEnumerable<int> ids)
        {
            // The array is used for the ID checks. The later usage checks enumerate the original
            // sequence again.
            var idsAsArray = ids.ToArray();

            CheckValidIDs(idsAsArray);
            CheckIDExists(idsAsArray);
            // Usage checks come after existence, so they only run for IDs that are known to exist.
            CheckHostsAreAssignedToHardwareTypes(ids);
            CheckDriverCollectionsAreAssignedToHardwareTypes(ids);
        }

        private static void CheckValidIDs(params int[] ids)
        {
            // The filter is deferred and is evaluated by Any and again by Join. For IDs 5, 0 and
            // -2 the message is "0,-2".
            var invalidIDs = ids.Where(x => x <= 0);
            if (invalidIDs.Any())
                throw new NetCimBusinessException("InvalidHardwareTypeID", string.Join(",", invalidIDs));
        }

        private static void CheckValidAttributes(HardwareTypeAttributes attributes)
        {
            if (attributes.Validate().Any())
                throw new NetCimBusinessException("InvalidHardwareTypeAttributes");
        }

        private void CheckIDExists(params int[] ids)
        {
            ICollection<int> unknownHardwareTypeIDs;
            // The reader fills unknownHardwareTypeIDs, and those IDs are joined with commas into
            // the message.
            if (!hardwareTypeReader.CheckHardwareTypeIDsExist(ids, out unknownHardwareTypeIDs))
                throw new NetCimBusinessException("UnknownHardwareTypeID", string.Join(",", unknownHardwareTypeIDs));
        }

        private void CheckAttributes(IHardwareTypeAttributes attributes, int? idToExclude = null)
        {
            // The name must be unique, ignoring idToExclude when it is set.
            if (hardwareTypeReader.CheckHardwareTypeNameExists(attributes.Name, idToExclude))
                throw new NetCimBusinessException("HardwareTypeNameAlreadyExists", attributes.Name);
        }

        private void CheckHostsAreAssignedToHardwareTypes(IEnumerable<int> ids)
        {
            // The message lists every requested ID, not just the ones that hosts are assigned to.
            if (hardwareTypeReader.AreHostsAssignedToHardwareTypes(ids))
                throw new NetCimBusinessException("HardwareTypeIsAssignedToHosts", string.Join(", ", ids));
        }

        private void CheckDriverCollectionsAreAssignedToHardwareTypes(IEnumerable<int> ids)
        {
            foreach (var id in ids)
            {
                var driverCollectionFilter = new DriverCollectionFilter
                {
                    HardwareTypeID = id
                };
                // One query is made per ID, with Int32.MaxValue as the page size so every
                // collection for that hardware type is returned.
                var driverCollections = driverCollectionReader.ListDriverCollections(driverCollectionFilter, null, 0, Int32.MaxValue);

                // The loop stops at the first ID that has collections. Each collection is shown as
                // "(name | architecture | version)", and entries are separated by commas.
                if (driverCollections.Items.Count > 0)
                    throw new NetCimBusinessException("DriverCollectionsAreAssignedToHardwareType", string.Join(", ", driverCollections.Items.Select(h => string.Format("({0} | {1} | {2})", h.HardwareTypeName, h.OSArchitecture, h.OSVersion))));
            }
        }
    }
}
