/*
 * Extends the package distribution manager with start and stop, delete calls taking a content
 * server id or string package ids, and events for deleted content server and package assignments.
 */
using System.Collections.Generic;
using Velvenor.NetCim6.Common.PackageManagement;

namespace Velvenor.NetCim6.Core
{
    internal delegate void PackageAssignmentDeletedHandler(IEnumerable<string> packageIDs);

    internal interface IInternalPackageDistributionManager : IPackageDistributionManager
    {
        event ContentServerAssignmentDeletedHandler ContentServerAssignmentDeleted;
        event PackageAssignmentDeletedHandler PackagesAssignmentsDeleted;

        void Start();

        void Stop();

        void DeleteContentServer(int contentServerID);

        void DeletePackages(IEnumerable<string> packageIDs);
    }
}
