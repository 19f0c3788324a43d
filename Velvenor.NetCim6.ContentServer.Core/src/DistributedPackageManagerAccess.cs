/*
 * Wraps the package distribution calls that a content server makes to the central server. Each
 * method opens its own NetCimServerProxy in a using block, so no connection is shared between
 * calls and each one is disposed before the method returns. Every public method catches any
 * exception, logs it, and turns it into null, false or nothing, so the PackageDownloadClient loop
 * keeps running when the server cannot be reached. For one delivery, the calls go in this order:
 * NextPendingDistributedPackage, SetDistributedPackageStarted, UpdateDistributedPackageState on
 * each progress tick, and then SetDistributedPackageCompleted.
 */
using System;
using System.Linq;
using System.Reflection;
using cscommon = Velvenor.NetCim6.ContentServer.Common;
using cscore = Velvenor.NetCim6.ContentServer.Core;
using log4net;
using Velvenor.NetCim6.Client;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.PackageManagement;

namespace Velvenor.NetCim6.ContentServer.Core
{
    public class DistributedPackageManagerAccess : cscore.IDistributedPackageManagerAccess
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public DistributedPackageManagerAccess()
        {
        }

        /// <summary>
        /// Runs once before the download loop starts. Deliveries this server left in Distributing
        /// are cancelled and then distributed again. Failures are only logged.
        /// </summary>
        public void ResetDistributedPackages(string contentServerName)
        {
            try
            {
                using (NetCimServerProxy proxy = new NetCimServerProxy())
                {
                    DistributedPackageFilter filter = new DistributedPackageFilter()
                    {
                        ContentServerName = contentServerName,
                        State = PackageDistributionState.Distributing
                    };
                    // Only the first 1000 matches are read (offset 0, count 1000). The other list
                    // calls in this class use the same limit, except ListPackageIDs, which reads all pages.
                    var multiResult = proxy.PackageDistributionManager.ListDistributedPackages(filter, null, 0, 1000).Items;
                    // Server calls are skipped when nothing was left in Distributing, but the
                    // debug line below still runs, with an empty ID list.
                    if (multiResult.Any())
                    {
                        int[] distributedPackageIDs = multiResult.Select(x => x.ID).ToArray();
                        // The same ID array is cancelled first and then distributed, so each
                        // delivery goes through the server's cancel step before it is queued
                        // again.
                        proxy.PackageDistributionManager.Cancel(distributedPackageIDs);
                        proxy.PackageDistributionManager.Distribute(distributedPackageIDs);
                    }

                    Log.DebugFormat("Reset distributed packages successfully done. ContentServer: '{0}', DistributedPackageIDs: '{1}'", contentServerName, string.Join(",", multiResult.Select(x => x.ID)));
                }
            }
            catch (Exception e)
            {
                Log.Error("Reset distributed packages failed", e);
            }
        }

        public DistributedPackage NextPendingDistributedPackage(string contentServerName)
        {
            try
            {
                using (NetCimServerProxy proxy = new NetCimServerProxy())
                {
                    // The state is the two enum flags combined with a bitwise OR, so one call asks
                    // for both Sequenced and Forced deliveries.
                    DistributedPackageFilter filter = new DistributedPackageFilter()
                    {
                        ContentServerName = contentServerName,
                        State = PackageDistributionState.Sequenced | PackageDistributionState.Forced
                    };
                    var multiResult = proxy.PackageDistributionManager.ListDistributedPackages(filter, null, 0, 1000).Items;
                    // The oldest state change wins, and PackageID breaks ties. Ordering covers
                    // only the deliveries read by the call above. An empty list gives null, which
                    // Download takes as the end of the round.
                    return multiResult.OrderBy(x => x.StateTime).ThenBy(x => x.PackageID).FirstOrDefault();
                }
            }
            catch (Exception e)
            {
                Log.Error("Next pending distributed package failed", e);
                return null;
            }
        }

        /// <summary>
        /// Sequenced and Forced move to Distributing, with the current state passed as
        /// the required state. Any other state makes no server call and still returns true. The
        /// local object changes only after the server call succeeds.
        /// </summary>
        public bool SetDistributedPackageStarted(DistributedPackage distributedPackage)
        {
            try
            {
                using (NetCimServerProxy proxy = new NetCimServerProxy())
                {
                    // Stays null for any state other than Sequenced or Forced, and that skips the
                    // update below.
                    PackageDistributionState? newState = null;
                    if (distributedPackage.State == PackageDistributionState.Sequenced)
                    {
                        newState = PackageDistributionState.Distributing;
                    }
                    else if (distributedPackage.State == PackageDistributionState.Forced)
                    {
                        newState = PackageDistributionState.Distributing;
                    }

                    if (newState != null)
                    {
                        // The local State is sent as the required state, so the server is told
                        // which state this client believes the delivery is in.
                        proxy.PackageDistributionManager.UpdateDistributedPackageState(distributedPackage.ID, distributedPackage.State, newState.Value);
                        distributedPackage.State = newState.Value;
                    }
                }

                Log.DebugFormat("Set distributed package started successfully done. DistributedPackageID: '{0}'", distributedPackage.ID);
                return true;
            }
            catch (Exception e)
            {
                Log.Error("Set distributed package started failed", e);
                return false;
            }
        }

        /// <summary>
        /// A null or empty message counts as success, and any text marks the delivery Failed. The
        /// started state Distributing is the required state.
        /// </summary>
        public bool SetDistributedPackageCompleted(DistributedPackage distributedPackage, string errorMessage)
        {
            try
            {
                PackageDistributionState requiredState = PackageDistributionState.Distributing;
                PackageDistributionState newState = !string.IsNullOrEmpty(errorMessage) ? PackageDistributionState.Failed : PackageDistributionState.Distributed;

                using (NetCimServerProxy proxy = new NetCimServerProxy())
                {
                    // The errorMessage is passed through unchanged, including null when the
                    // download succeeded.
                    proxy.PackageDistributionManager.UpdateDistributedPackageState(distributedPackage.ID, requiredState, newState, errorMessage);
                    distributedPackage.State = newState;
                }

                Log.DebugFormat("Set distributed package completed successfully done. DistributedPackageID: '{0}', RequiredState: '{1}', NewState: '{2}', ErrorMessage: '{3}'", distributedPackage.ID, requiredState, newState, errorMessage);
                return true;
            }
            catch (Exception e)
            {
                Log.Error("Set distributed package completed failed", e);
                return false;
            }
        }

        public bool UpdateDistributedPackageState(int distributedPackageID, int progress, PackageDistributionState requiredState)
        {
            try
            {
                // New and required state are the same value, so this call asks for no state
                // change. Progress is used only in the log line below.
                PackageDistributionState newState = requiredState;
                using (NetCimServerProxy proxy = new NetCimServerProxy())
                {
                    proxy.PackageDistributionManager.UpdateDistributedPackageState(distributedPackageID, requiredState, newState);
                }

                Log.DebugFormat("Update distributed package state successfully done. DistributedPackageID: '{0}', RequiredState: '{1}', NewState: '{2}', Progress: '{3}'", distributedPackageID, requiredState, newState, progress);
                // A false return from the catch below makes PackageDownloadClient.TimerElapsed
                // cancel the running download and stop its timer.
                return true;
            }
            catch (Exception e)
            {
                Log.Error("Update distributed package state failed", e);
                return false;
            }
        }

        public bool CheckDistributedPackageCanceledOrObsolete(DistributedPackage distributedPackage)
        {
            try
            {
                using (NetCimServerProxy proxy = new NetCimServerProxy())
                {
                    DistributedPackageFilter filter = new DistributedPackageFilter()
                    {
                        ID = distributedPackage.ID
                    };
                    var multiResult = proxy.PackageDistributionManager.ListDistributedPackages(filter, null, 0, 1000).Items;
                    // SingleOrDefault throws when more than one delivery matches the ID, and the
                    // catch then returns false.
                    var packageDistribution = multiResult.SingleOrDefault();
                    // True only if the server still has the delivery and it is either Canceled or
                    // at another revision. For example, local revision 3 against server revision 4
                    // gives true. A delivery the server no longer lists gives false.
                    bool result = (packageDistribution != null && (packageDistribution.State == PackageDistributionState.Canceled || (distributedPackage.Revision != packageDistribution.Revision)));

                    Log.DebugFormat("Check distributed package canceled or obsolete successfully done. DistributedPackageID: '{0}', Result: '{1}'", distributedPackage.ID, result);
                    return result;
                }
            }
            catch (Exception e)
            {
                Log.Error("Check distributed package canceled or obsolete failed", e);
                return false;
            }
        }

        public System.Collections.Generic.List<string> ListPackageIDs(string contentServerName)
        {
            try
            {
                using (NetCimServerProxy proxy = new NetCimServerProxy())
                {
                    DistributedPackageFilter filter = new DistributedPackageFilter()
                    {
                        ContentServerName = contentServerName
                    };
                    var packageIDs = new System.Collections.Generic.List<string>();
                    int offset = 0;
                    // Reads pages of 1000 until a short page comes back. For example, 2500 matches
                    // take pages of 1000, 1000 and 500. Exactly 2000 matches take a third call
                    // that returns 0 items.
                    while (true)
                    {
                        var multiResult = proxy.PackageDistributionManager.ListDistributedPackages(filter, null, offset, 1000).Items.ToList();
                        packageIDs.AddRange(multiResult.Select(x => x.PackageID));
                        if (multiResult.Count < 1000)
                        {
                            break;
                        }
                        offset += multiResult.Count;
                    }
                    return packageIDs;
                }
            }
            catch (Exception e)
            {
                Log.Error("List package ids failed", e);
                // Null means failure, and PackageDownloadClient.Cleanup then skips deleting
                // anything.
                return null;
            }
        }

        public void AddDistributedPackages(string contentServerName, System.Collections.Generic.IEnumerable<string> packageIDs)
        {
            try
            {
                using (NetCimServerProxy proxy = new NetCimServerProxy())
                {
                    proxy.PackageDistributionManager.AddDistributedPackages(contentServerName, packageIDs);
                }
            }
            catch (Exception e)
            {
                // Failures are only logged, so RegisterProcess cannot tell that its renamed
                // directories were not added.
                Log.Error("Add distributed packages failed", e);
            }
        }
    }
}
