using System;
using System.Collections.Generic;
using System.Linq;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.VirtualOSManagement;
using Velvenor.NetCim6.DataAccess;

namespace Velvenor.NetCim6.Core.VirtualOSManagement
{
    /// <summary>
    /// Format checks run before reader lookups. Each failed check throws NetCimBusinessException
    /// with a key and the values involved.
    /// </summary>
    internal class VirtualOSValidation : IVirtualOSValidation
    {
        private readonly IVirtualOSReader reader;

        public VirtualOSValidation(IVirtualOSReader reader)
        {
            this.reader = reader ?? throw new ArgumentNullException(nameof(reader));
        }

        /// <summary>
        /// Both checks share the ID format check, so a zero or negative ID is rejected before the
        /// reader is asked.
        /// </summary>
        public void ValidateGetVirtualOS(int id)
        {
            CheckValidID(id);
            CheckIDExists(id);
        }

        public void ValidateAddVirtualOS(VirtualOSAttributes attributes)
        {
            CheckValidAttributes(attributes);
            CheckAttributes(attributes);
        }

        /// <summary>
        /// A given version list must number its versions 1, 2, 3 and so on without a gap.
        /// </summary>
        public void ValidateUpdateVirtualOS(int id, VirtualOSAttributes attributes, IEnumerable<VirtualOSVersionAttributes> versions, int? overrideVersionFrom)
        {
            CheckValidID(id);
            CheckValidAttributes(attributes);
            // A null version list skips the version checks, and the other checks still run.
            if (versions != null)
            {
                if (versions.Any(x => x.Validate().Any()))
                    throw new NetCimBusinessException("InvalidVirtualOSAttributes");

                // After sorting, each version must equal its position plus one. 2, 1, 3 passes; 1,
                // 3 fails because 3 is not 2; 1, 1 fails as a duplicate. An empty list passes.
                if (versions.Select(x => x.Version).OrderBy(x => x).Where((version, index) => version != index + 1).Any())
                    throw new NetCimBusinessException("VirtualOSVersionSequenceNotComplete", string.Join(", ", versions.Select(x => x.Version)));
            }

            // The database checks run only after every format check has passed.
            CheckIDExists(id);
            // Passing the own ID lets an update keep its current name.
            CheckAttributes(attributes, id);
        }

        public void ValidateDeleteVirtualOS(int id)
        {
            CheckValidID(id);
            CheckIDExists(id);
        }

        private static void CheckValidID(int id)
        {
            if (id <= 0)
                throw new NetCimBusinessException("InvalidVirtualOSID", id.ToString());
        }

        private static void CheckValidAttributes(VirtualOSAttributes attributes)
        {
            if (attributes.Validate().Any())
                throw new NetCimBusinessException("InvalidVirtualOSAttributes");
        }

        private void CheckIDExists(int id)
        {
            if (!this.reader.VirtualOSExists(id))
                throw new NetCimBusinessException("UnknownVirtualOSID", id.ToString());
        }

        private void CheckAttributes(VirtualOSAttributes attributes, int? idToExclude = null)
        {
            // With a null idToExclude, as on add, any stored virtual OS with this name is a
            // conflict.
            if (this.reader.VirtualOSNameExists(attributes.Name, idToExclude))
                throw new NetCimBusinessException("VirtualOSNameAlreadyExists", attributes.Name);
        }
    }
}
