/*
 * Declares the callback signatures used to signal content server, package and host job events
 * inside the core library.
 */
using System.Collections.Generic;

namespace Velvenor.NetCim6.Core
{
    internal delegate void ContentServerAssignmentDeletedHandler(int contentServerID);
    internal delegate void DeleteContentServerHandler(int contentServerID);
    internal delegate void DeletePackageHandler(IEnumerable<string> packageIDs);
    internal delegate void HostJobAddedHandler();
}
