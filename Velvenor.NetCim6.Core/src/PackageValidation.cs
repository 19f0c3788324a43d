using System.Collections.Generic;
using System.Linq;
using log4net;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.DataAccess;
using System;
using System.Reflection;

namespace Velvenor.NetCim6.Core
{
    internal class PackageValidation : IPackageValidation
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IPackageReader packageReader;

        public PackageValidation(IPackageReader packageReader)
        {
            if (packageReader == null)
                throw new ArgumentNullException("packageReader");

            this.packageReader = packageReader;
        }

        /// <summary>
        /// Called when getting package informations. Validates if the input parameters
        /// are valid and are available.
        /// </summary>
        /// <param name="id">Package ID.</param>
        public void ValidateGetPackage(string id)
        {
            var ids = new[] { id };
            CheckValidIDs(ids);
            CheckIDsExist(ids);
        }

        /// <summary>
        /// Called when deleting packages. Validates if the input parameters
        /// are valid and are available.
        /// </summary>
        /// <param name="ids">Package IDs.</param>
        public void ValidateDeletePackages(IEnumerable<string> ids)
        {
            // Format is checked before existence so malformed IDs never reach the reader.
            CheckValidIDs(ids);
            CheckIDsExist(ids);
        }

        private static void CheckValidIDs(IEnumerable<string> ids)
        {
            // Only the length is checked, so any six-character string passes, not just hex; a null
            // entry throws NullReferenceException here.
            var invalidIDs = ids.Where(id => id.Length != 6);
            // The lazy Where is enumerated twice, once for Count and once for Join.
            if (invalidIDs.Count() > 0)
                throw new NetCimBusinessException("InvalidPackageID", String.Join(", ", invalidIDs));
        }

        private void CheckIDsExist(IEnumerable<string> ids)
        {
            ICollection<string> unknownIDs;
            // Every unknown ID is reported in one message, joined with ", ".
            if (!this.packageReader.PackageIDExists(ids, out unknownIDs))
                throw new NetCimBusinessException("UnknownPackageID", String.Join(", ", unknownIDs));
        }
    }
}
