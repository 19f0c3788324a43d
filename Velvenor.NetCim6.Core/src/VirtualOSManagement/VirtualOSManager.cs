using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.VirtualOSManagement;
using Velvenor.NetCim6.DataAccess;

namespace Velvenor.NetCim6.Core.VirtualOSManagement
{
    /// <summary>
    /// Front door for virtual operating systems: each call validates, then reaches data access or
    /// packages. Business errors pass through unchanged; anything else is logged and wrapped in
    /// NetCimException.
    /// </summary>
    internal class VirtualOSManager : IVirtualOSManager
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IVirtualOSValidation validation;
        private readonly IVirtualOSDataAccess dataAccess;
        private readonly IInternalPackageManager packageManager;

        public VirtualOSManager(IVirtualOSDataAccess dataAccess, IInternalPackageManager packageManager)
        {
            this.dataAccess = dataAccess ?? throw new ArgumentNullException(nameof(dataAccess));
            this.packageManager = packageManager ?? throw new ArgumentNullException(nameof(packageManager));
            // Validation is built here rather than injected, on the data access as its reader.
            this.validation = new VirtualOSValidation(dataAccess);
        }

        public ListResult<VirtualOS> ListVirtualOperatingSystems(VirtualOSFilter filter = null, IEnumerable<OrderDefinition<VirtualOSPropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
        {
            return ManagerCall.Execute(Log, "listing virtual operating systems", () => dataAccess.ListVirtualOperatingSystems(filter, orderDefinitions, skip, take));
        }

        public VirtualOS GetVirtualOS(int id)
        {
            return ManagerCall.Execute(Log, "getting virtual OS", () =>
            {
                validation.ValidateGetVirtualOS(id);
                return dataAccess.GetVirtualOS(id);
            });
        }

        /// <summary>
        /// Every virtual OS gets a fresh package.
        /// </summary>
        public int AddVirtualOS(VirtualOSAttributes attributes)
        {
            if (attributes == null)
                throw new ArgumentNullException(nameof(attributes));

            return ManagerCall.Execute(Log, "adding virtual OS", () =>
            {
                validation.ValidateAddVirtualOS(attributes);
                return dataAccess.AddVirtualOS(attributes, packageManager.CreatePackage());
            });
        }

        public bool UpdateVirtualOS(int id, VirtualOSAttributes attributes, IEnumerable<VirtualOSVersionAttributes> versions = null, int? overrideVersionFrom = null)
        {
            if (attributes == null)
                throw new ArgumentNullException(nameof(attributes));

            return ManagerCall.Execute(Log, "updating virtual OS", () =>
            {
                validation.ValidateUpdateVirtualOS(id, attributes, versions, overrideVersionFrom);
                string packageID;
                return dataAccess.UpdateVirtualOS(id, attributes, versions, overrideVersionFrom, out packageID);
            });
        }

        /// <summary>
        /// The row goes first, then its package; a failure on the package is only logged.
        /// </summary>
        public void DeleteVirtualOS(int id)
        {
            ManagerCall.Execute(Log, "deleting virtual OS", () =>
            {
                validation.ValidateDeleteVirtualOS(id);
                string packageID;
                dataAccess.DeleteVirtualOS(id, out packageID);
                try
                {
                    packageManager.DeletePackages(new[] { packageID });
                }
                catch (Exception e)
                {
                    Log.Warn(string.Format("Deleting package '{0}' of virtual OS failed.", packageID), e);
                }
            });
        }
    }
}
