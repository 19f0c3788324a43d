/*
 * Keeps a table of distributed packages (assignments of packages to content servers) in step with
 * the allocated packages. It moves each row between distribution states and tells the affected
 * content servers to refresh. Start launches a background thread whose Exec loop runs
 * ManageDistributedPackages about once a minute. The public Distribute, Cancel, Delete and Add
 * methods change the same rows on demand. State transitions mostly go through
 * packageDistributionDataAccess.UpdateDistributedPackageState with a set of required states, and
 * most writes happen under lock (this), which the background pass shares with the public methods.
 * Content servers are notified by name afterwards, with names resolved from rows that were listed
 * before the change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.ContentServerManagement;
using Velvenor.NetCim6.Common.PackageManagement;
using Velvenor.NetCim6.ContentServer.Client;
using Velvenor.NetCim6.DataAccess;

namespace Velvenor.NetCim6.Core
{
    using ContentServer = Velvenor.NetCim6.Common.ContentServerManagement.ContentServer;

    /// <summary>
    /// One instance serves both interfaces; its own reference is the monitor used by every lock
    /// (this) below, shared by the background thread and callers.
    /// </summary>
    internal class PackageDistributionManager : IInternalPackageDistributionManager, IPackageDistributionManager
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Source of the distributed-package rows; every insert, state change, revision update and
        /// delete in this class goes through it.
        /// </summary>
        private readonly IPackageDistributionDataAccess packageDistributionDataAccess;

        private readonly IPackageReader packageReader;

        private readonly IContentServerReader contentServerReader;

        private readonly IRuntimePermissionReader runtimePermissionReader;

        /// <summary>
        /// Decides, from the UTC time of day and a content server's business time block, whether
        /// that server is inside its distribution time frame; only ManageDistributedPackages uses
        /// it.
        /// </summary>
        private readonly DistributedPackageAnalyzer distributedPackageAnalyzer;

        /// <summary>
        /// Non-null only while Start waits for Exec to signal that the thread has begun; it is
        /// disposed and cleared right after.
        /// </summary>
        private ManualResetEvent eventStarted;

        /// <summary>
        /// Volatile so the background loop sees the value Stop writes; the loop checks it between
        /// passes and once per second while sleeping.
        /// </summary>
        private volatile bool terminated;

        /// <summary>
        /// Null means stopped; Start and Stop use it to ignore repeated calls.
        /// </summary>
        private Thread thread;

        /// <summary>
        /// Rejects null dependencies with ArgumentNullException naming the parameter, so the other
        /// methods can use the fields without checks.
        /// </summary>
        public PackageDistributionManager(IPackageDistributionDataAccess packageDistributionDataAccess, IPackageReader packageReader, IContentServerReader contentServerReader, IRuntimePermissionReader runtimePermissionReader)
        {
            if (packageDistributionDataAccess == null)
            {
                throw new ArgumentNullException("packageDistributionDataAccess");
            }

            if (packageReader == null)
            {
                throw new ArgumentNullException("packageReader");
            }

            if (contentServerReader == null)
            {
                throw new ArgumentNullException("contentServerReader");
            }

            if (runtimePermissionReader == null)
            {
                throw new ArgumentNullException("runtimePermissionReader");
            }

            this.packageDistributionDataAccess = packageDistributionDataAccess;
            this.packageReader = packageReader;
            this.contentServerReader = contentServerReader;
            this.runtimePermissionReader = runtimePermissionReader;

            this.eventStarted = null;
            this.terminated = false;
            this.thread = null;

            distributedPackageAnalyzer = new DistributedPackageAnalyzer();
        }

        /// <summary>
        /// Raised by DeleteContentServer with the server ID, also when that server had no rows; a
        /// handler exception that is not a NetCimException reaches the caller wrapped in one.
        /// </summary>
        public event ContentServerAssignmentDeletedHandler ContentServerAssignmentDeleted;

        /// <summary>
        /// Raised by DeletePackages with the same packageIDs sequence the caller passed, after
        /// matching rows were canceled and deleted.
        /// </summary>
        public event PackageAssignmentDeletedHandler PackagesAssignmentsDeleted;

        /// <summary>
        /// Starts the background thread once; while a thread exists, further calls do nothing.
        /// </summary>
        public void Start()
        {
            if (this.thread == null)
            {
                Log.Debug("Start");

                this.eventStarted = new ManualResetEvent(false);
                this.terminated = false;
                this.thread = new Thread(Exec);
                this.thread.Start();
                // Blocks until Exec sets the event, so Start returns only once Exec is running;
                // the event is disposed only after this wait returns.
                this.eventStarted.WaitOne();
                this.eventStarted.Dispose();
                this.eventStarted = null;

                Log.Debug("Started");
            }
        }

        /// <summary>
        /// A pass already inside ManageDistributedPackages runs to its end first; after that, the
        /// sleep loop notices terminated within about one second.
        /// </summary>
        public void Stop()
        {
            if (this.thread != null)
            {
                Log.Debug("Stop");

                this.terminated = true;
                this.thread.Join();
                // Clearing the field lets a later Start launch a new thread.
                this.thread = null;

                Log.Info("Stopped");
            }
        }

        /// <summary>
        /// Forces distribution of the given row IDs: rows in an eligible state move to Forced and
        /// their content servers are notified; if no ID matches, only a warning is logged.
        /// </summary>
        public void Distribute(params int[] ids)
        {
            try
            {
                if (ids == null)
                {
                    throw new ArgumentNullException("ids");
                }

                // These combined flags are the same required-state set that
                // DistributeDistributedPackages uses, so the listed rows are the ones that
                // transition can accept.
                var filter = new DistributedPackageFilter
                {
                    State = PackageDistributionState.Allocated | PackageDistributionState.Sequenced | PackageDistributionState.Canceled | PackageDistributionState.Failed | PackageDistributionState.Canceling
                };
                // Only the first 1000 matching rows are listed, so an eligible ID beyond them is
                // treated as not found.
                ListResult<DistributedPackage> distributedPackages = packageDistributionDataAccess.ListDistributedPackages(filter, null, 0, 1000);

                if (distributedPackages.Items.Any())
                {
                    // The deferred join keeps each requested ID that has a listed row, in request
                    // order and with duplicates; for example, ids {5, 9, 5} with listed rows 5 and
                    // 7 give {5, 5}. The query runs again each time it is enumerated.
                    IEnumerable<int> joinIds = from id in ids
                        join distributedPackage in distributedPackages.Items on id equals distributedPackage.ID
                        select id;

                    if (joinIds.Any())
                    {
                        ICollection<int> updatedContentServerIDs;

                        // The transition runs under the instance lock so it cannot interleave with
                        // a background pass; the notification below runs outside the lock.
                        lock (this)
                        {
                            DistributeDistributedPackages(joinIds, out updatedContentServerIDs, PackageDistributionState.Forced);
                        }

                        // Names are resolved from the rows listed before the update; only servers
                        // whose IDs the update reported are notified.
                        ICollection<string> contentServerNames = ResolveContentServerNames(distributedPackages.Items, updatedContentServerIDs);

                        NotifyContentServers(contentServerNames);
                    }
                    else
                    {
                        Log.Warn("No packages to distribute. IDs not found or invalid package distribution state.");
                    }
                }
                else
                {
                    Log.Warn("No packages found that match any allowed state for package distribution");
                }
            }
            catch (NetCimException)
            {
                // A NetCimException passes through unchanged; any other exception, including the
                // ArgumentNullException above, is logged and wrapped.
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Distribute failed", ex);
                throw new NetCimException("Distribute failed", ex);
            }
        }

        /// <summary>
        /// Moves the given rows to Canceling and notifies their servers; unlike Distribute, nothing
        /// is logged when no ID matches.
        /// </summary>
        public void Cancel(params int[] ids)
        {
            try
            {
                if (ids == null)
                {
                    throw new ArgumentNullException("ids");
                }

                // This is the source-state set of CancelDistributedPackages, so only rows that the
                // cancel accepts are listed (up to 1000).
                var filter = new DistributedPackageFilter
                {
                    State = PackageDistributionState.Sequenced | PackageDistributionState.Postponed | PackageDistributionState.Canceling | PackageDistributionState.Forced | PackageDistributionState.Distributing
                };
                ListResult<DistributedPackage> distributedPackages = packageDistributionDataAccess.ListDistributedPackages(filter, null, 0, 1000);

                if (distributedPackages.Items.Any())
                {
                    IEnumerable<int> joinIds = from id in ids
                        join distributedPackage in distributedPackages.Items on id equals distributedPackage.ID
                        select id;

                    if (joinIds.Any())
                    {
                        ICollection<int> updatedContentServerIDs;

                        lock (this)
                        {
                            CancelDistributedPackages(joinIds, out updatedContentServerIDs);
                        }

                        ICollection<string> contentServerNames = ResolveContentServerNames(distributedPackages.Items, updatedContentServerIDs);

                        NotifyContentServers(contentServerNames);
                    }
                }
            }
            catch (NetCimException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Cancel failed", ex);
                throw new NetCimException("Cancel failed", ex);
            }
        }

        /// <summary>
        /// Passes straight to the data access layer and only adds exception wrapping; the defaults
        /// list the first 1000 rows without a filter.
        /// </summary>
        public ListResult<DistributedPackage> ListDistributedPackages(DistributedPackageFilter filter = null, IEnumerable<OrderDefinition<DistributedPackagePropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
        {
            try
            {
                return packageDistributionDataAccess.ListDistributedPackages(filter, orderDefinitions, skip, take);
            }
            catch (NetCimException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("List distributed packages failed", ex);
                throw new NetCimException("List distributed packages failed", ex);
            }
        }

        /// <summary>
        /// Removes every row of one content server: rows in an active state are canceled first,
        /// then all listed rows are deleted, servers of canceled rows are notified and
        /// ContentServerAssignmentDeleted is raised.
        /// </summary>
        public void DeleteContentServer(int contentServerID)
        {
            try
            {
                var filter = new DistributedPackageFilter
                {
                    ContentServerIDs = new List<int>
                    {
                        contentServerID
                    }
                };
                // At most the first 1000 rows of the server are handled in one call.
                ListResult<DistributedPackage> distributedPackages = packageDistributionDataAccess.ListDistributedPackages(filter, null, 0, 1000);

                if (distributedPackages.Items.Any())
                {
                    // Rows in states other than Sequenced, Forced, Postponed or Distributing are
                    // deleted without a cancel.
                    IEnumerable<int> idsToCancel = distributedPackages.Items.Where(x => x.State == PackageDistributionState.Sequenced || x.State == PackageDistributionState.Forced || x.State == PackageDistributionState.Postponed || x.State == PackageDistributionState.Distributing).Select(x => x.ID);
                    // Stays null when nothing is canceled; ResolveContentServerNames skips null
                    // collections, so then no server is notified.
                    ICollection<int> contentServerIDs = null;

                    lock (this)
                    {
                        if (idsToCancel.Any())
                        {
                            CancelDistributedPackages(idsToCancel, out contentServerIDs);
                        }

                        IEnumerable<int> ids = distributedPackages.Items.Select(x => x.ID);
                        // Deletes every listed row, including those just moved to Canceling; the
                        // server IDs that the cancel returned decide which servers are notified,
                        // with names taken from the list read before deletion.
                        DeleteDistributedPackagesInternal(ids);

                        ICollection<string> contentServerNames = ResolveContentServerNames(distributedPackages.Items, contentServerIDs);

                        // Here notification starts inside the lock, but it only starts tasks, so
                        // the lock is not held during the network calls.
                        NotifyContentServers(contentServerNames);
                    }
                }

                ContentServerAssignmentDeleted?.Invoke(contentServerID);
            }
            catch (NetCimException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Delete distributed packages for content server failed", ex);
                throw new NetCimException("Delete distributed packages for content server failed", ex);
            }
        }

        public void DeletePackages(IEnumerable<string> packageIDs)
        {
            if (packageIDs == null)
            {
                throw new ArgumentNullException("packageIDs");
            }

            try
            {
                // The filter gets a list copy of the IDs; as in DeleteContentServer, at most 1000
                // matching rows are handled, and a null argument above throws before the wrapping
                // try.
                var filter = new DistributedPackageFilter
                {
                    PackageIDs = packageIDs.ToList()
                };

                ListResult<DistributedPackage> distributedPackages = packageDistributionDataAccess.ListDistributedPackages(filter, null, 0, 1000);

                if (distributedPackages.Items.Any())
                {
                    IEnumerable<int> idsToCancel =
                        distributedPackages.Items.Where(x => x.State == PackageDistributionState.Sequenced || x.State == PackageDistributionState.Forced || x.State == PackageDistributionState.Postponed || x.State == PackageDistributionState.Distributing).Select(x => x.ID);
                    ICollection<int> contentServerIDs = null;

                    lock (this)
                    {
                        if (idsToCancel.Any())
                        {
                            CancelDistributedPackages(idsToCancel, out contentServerIDs);
                        }

                        IEnumerable<int> ids = distributedPackages.Items.Select(x => x.ID);
                        DeleteDistributedPackagesInternal(ids);

                        ICollection<string> contentServerNames = ResolveContentServerNames(distributedPackages.Items, contentServerIDs);

                        NotifyContentServers(contentServerNames);
                    }
                }

                // The event receives the caller's sequence, not the copied list, so handlers
                // enumerate the original sequence again.
                PackagesAssignmentsDeleted?.Invoke(packageIDs);
            }
            catch (NetCimException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Delete distributed packages failed", ex);
                throw new NetCimException("Delete distributed packages failed", ex);
            }
        }

        /// <summary>
        /// Moves one row from requiredState to newState and stores errorMessage through the data
        /// access; it returns true only if exactly one row was updated. For example, a row in some
        /// other state gives a count of 0 and false.
        /// </summary>
        public bool UpdateDistributedPackageState(int distributedPackageID, PackageDistributionState requiredState, PackageDistributionState newState, string errorMessage = null)
        {
            try
            {
                Log.DebugFormat("UpdateDistributedPackageState, distributedPackageID: {0}, requiredState: {1}, newState: {2}, errorMessage: {3}.", distributedPackageID, requiredState, newState, errorMessage);

                lock (this)
                {
                    var ids = new List<int>
                    {
                        distributedPackageID
                    };

                    return UpdateDistributedPackageStates(ids, requiredState, newState, errorMessage);
                }
            }
            catch (NetCimException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Update distributed package state failed", ex);
                throw new NetCimException("Update distributed package state failed", ex);
            }
        }

        /// <summary>
        /// Assigns packages to a content server found by its internal name; the IDs are matched
        /// case-insensitively against the package catalog, new rows are added as Allocated and then
        /// moved to Sequenced. Returns true when every returned row reached Sequenced.
        /// </summary>
        public bool AddDistributedPackages(string contentServerName, IEnumerable<string> packageIDs)
        {
            if (string.IsNullOrEmpty(contentServerName))
            {
                throw new ArgumentException("contentServerName is null or empty");
            }

            if (packageIDs == null)
            {
                throw new ArgumentNullException("packageIDs");
            }

            try
            {
                var contentServerFilter = new ContentServerFilter
                {
                    InternalName = contentServerName
                };

                // Takes the first of up to 1000 servers that match the internal name, read through
                // runtimePermissionReader; no match throws NetCimException.
                ContentServer contentServer = contentServerReader.ListContentServers(runtimePermissionReader, contentServerFilter, null, 0, 1000).Items.FirstOrDefault();

                if (contentServer == null)
                {
                    throw new NetCimException("Unknown content server name");
                }

                // IDs that differ only in case are collapsed, keeping the first spelling; for
                // example, {"a1", "A1", "b2"} becomes {"a1", "b2"}.
                List<string> uniqueIDs = packageIDs.Distinct(StringComparer.InvariantCultureIgnoreCase).ToList();

                // Only the first 1000 catalog packages are considered, so IDs outside them count
                // as unknown.
                IEnumerable<Package> packages = packageReader.ListPackages(null, null, 0, 1000).Items;

                // The uppercase comparison makes the join case-insensitive; each new row carries
                // the catalog's spelling of the ID and its current revision.
                List<AllocatedPackage> joinPackages = (from packageID in uniqueIDs
                    join package in packages on packageID.ToUpper() equals package.ID.ToUpper()
                    select new AllocatedPackage
                    {
                        ContentServerID = contentServer.ID,
                        PackageID = package.ID,
                        PackageRevision = package.Revision
                    }).ToList();

                /*
                 * Check if all packages were found
                 */
                if (joinPackages.Count != uniqueIDs.Count)
                {
                    // Any mismatch throws before anything is written. For example, {"a1", "b2"}
                    // with only A1 in the catalog joins to one row, and 1 != 2. Two catalog
                    // packages whose IDs differ only in case would give more rows than IDs and
                    // also throw.
                    throw new NetCimException("There are unknown package ids");
                }

                lock (this)
                {
                    // The insert and the following transition share one lock, so a background pass
                    // cannot act on the new Allocated rows in between.
                    ICollection<int> updatedIDs = AddDistributedPackages(joinPackages);

                    ICollection<int> contentServerIDs;
                    // The returned server IDs are ignored, and this method notifies no server.
                    return DistributeDistributedPackages(updatedIDs, out contentServerIDs, PackageDistributionState.Sequenced);
                }
            }
            catch (NetCimException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }

        /// <summary>
        /// Resolve the names for all content servers which have assignments.
        /// </summary>
        /// <param name="distributedPackages">The distributed packages.</param>
        /// <param name="contentServerIDs">The content server ids.</param>
        private static ICollection<string> ResolveContentServerNames(ICollection<DistributedPackage> distributedPackages, params ICollection<int>[] contentServerIDs)
        {
            var uniqueContentServerIDs = new HashSet<int>();
            // Null collections are skipped, so callers can pass an out value that was never
            // filled; the IDs from all collections are merged into one set.
            contentServerIDs.Where(x => x != null).ToList().ForEach(x => x.ToList().ForEach(y => uniqueContentServerIDs.Add(y)));

            // Only servers that have a row in distributedPackages get a name, and each name
            // appears once. For example, IDs {3, 5}, with two rows for server 3 and none for
            // server 5, give just server 3's name.
            return (from a in uniqueContentServerIDs
                join b in distributedPackages on a equals b.ContentServerID
                select b.ContentServerName).Distinct().ToList();
        }

        /// <summary>
        /// Executes a background process.
        /// </summary>
        private void Exec()
        {
            // Releases Start before the first pass, so Start does not wait for database work.
            eventStarted.Set();

            while (!terminated)
            {
                try
                {
                    // A failed pass is logged and the loop goes on, so one error does not end the
                    // thread.
                    ManageDistributedPackages();
                }
                catch (Exception ex)
                {
                    Log.Error("Manage distributed packages failed", ex);
                }

                // Waits up to 60 seconds in one-second steps and checks terminated at each step,
                // so passes start about a minute apart plus their own duration.
                int counter = 60;

                while (!terminated && counter > 0)
                {
                    counter--;
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Manages the distributed packages.
        /// </summary>
        private void ManageDistributedPackages()
        {
            // Each allocated package names a content server, a package and a revision; the
            // dictionary maps content server IDs to their business time blocks.
            ICollection<AllocatedPackage> allocatedPackages = packageDistributionDataAccess.ListAllocatedPackages();
            IDictionary<int, BusinessTimeBlock?> contentServers = packageDistributionDataAccess.ListContentServerBusinessTimeBlocks();
            
            ICollection<string> contentServerNames = null;

            DateTime now = DateTime.UtcNow;
            // Keeps only the UTC time of day; for example, 14:05:30 UTC becomes 14:05:30, and the
            // date is dropped.
            var currentTime = new TimeSpan(now.Hour, now.Minute, now.Second);

            lock (this)
            {
                // Reads all rows, unlike the 1000-row limit used elsewhere, and does it under the
                // lock so the public methods cannot change rows through this class during the
                // pass.
                ListResult<DistributedPackage> distributedPackages = packageDistributionDataAccess.ListDistributedPackages(null, null, 0, int.MaxValue);

                /*
                 * Join allocated packages with their distributed packages and content servers
                 */
                var joinContentServers = from allocatedPackage in allocatedPackages
                    join distributedPackage in distributedPackages.Items on new { PackageID = allocatedPackage.PackageID, ContentServerID = allocatedPackage.ContentServerID } equals new { PackageID = distributedPackage.PackageID, ContentServerID = distributedPackage.ContentServerID }
                    join contentServer in contentServers on allocatedPackage.ContentServerID equals contentServer.Key
                    select new
                    {
                        // Pairs each allocation with the row for the same package and content
                        // server, but only where the server has an entry in the time-block
                        // dictionary; rows without such a pair are handled as dangling below.
                        AllocatedPackage = allocatedPackage,
                        DistributedPackage = distributedPackage,
                        BusinessTimeBlock = contentServer.Value
                    };

                /*
                 * Should join all distributed packages in DB with packages in NetCIM DB
                 */
                var joinResult = from danglingID in distributedPackages.Items.Select(x => x.ID).Except(from item in joinContentServers select item.DistributedPackage.ID)
                    join distributedPackage in distributedPackages.Items on danglingID equals distributedPackage.ID
                    join contentServer in contentServers on distributedPackage.ContentServerID equals contentServer.Key
                    join package in packageReader.ListPackages(null, null, 0, 1000).Items on distributedPackage.PackageID equals package.ID
                    select new
                    {
                        // Dangling rows are kept only if their server has a time block and their
                        // package is among the first 1000 catalog packages; each carries that
                        // package's current revision.
                        DistributedPackage = distributedPackage,
                        Package = package,
                        BusinessTimeBlock = contentServer.Value
                    };

                /*
                 * Determine packages which is needed to insert
                 */
                IEnumerable<AllocatedPackage> insertItems = allocatedPackages.Except(from item in joinContentServers select item.AllocatedPackage);
                // Allocations without a row become insertItems; rightItems are paired rows whose
                // stored revision differs from the allocated one, for example a row at revision 3
                // with an allocation at revision 4.
                var rightItems = joinContentServers.Where(item => item.DistributedPackage.Revision != item.AllocatedPackage.PackageRevision);

                // Stale paired rows in an active state are canceled; stale rows in other states
                // only get the new revision further down.
                IEnumerable<int> updateItems0 = from item in rightItems
                    where item.DistributedPackage.State == PackageDistributionState.Sequenced || item.DistributedPackage.State == PackageDistributionState.Forced || item.DistributedPackage.State == PackageDistributionState.Postponed || item.DistributedPackage.State == PackageDistributionState.Distributing
                    select item.DistributedPackage.ID;

                // Rows with the current revision that wait in Sequenced or Postponed while their
                // server is outside its time frame are canceled here and returned to Allocated
                // further down.
                IEnumerable<int> updateItems1 = from item in joinContentServers.Except(rightItems)
                    where (item.DistributedPackage.State == PackageDistributionState.Sequenced || item.DistributedPackage.State == PackageDistributionState.Postponed) && !distributedPackageAnalyzer.IsInDistributionTimeFrame(currentTime, item.BusinessTimeBlock)
                    select item.DistributedPackage.ID;

                // leftItems are dangling rows whose revision differs from the catalog package's
                // revision.
                var leftItems = from item in joinResult
                    where item.DistributedPackage.Revision != item.Package.Revision
                    select item;

                // Same rule as updateItems0, applied to dangling rows.
                IEnumerable<int> updateItems2 = from item in leftItems
                    where item.DistributedPackage.State == PackageDistributionState.Sequenced || item.DistributedPackage.State == PackageDistributionState.Forced || item.DistributedPackage.State == PackageDistributionState.Postponed || item.DistributedPackage.State == PackageDistributionState.Distributing
                    select item.DistributedPackage.ID;

                // Same rule as updateItems1, applied to dangling rows.
                IEnumerable<int> updateItems3 = from item in joinResult.Except(leftItems)
                    where (item.DistributedPackage.State == PackageDistributionState.Sequenced || item.DistributedPackage.State == PackageDistributionState.Postponed) && !distributedPackageAnalyzer.IsInDistributionTimeFrame(currentTime, item.BusinessTimeBlock)
                    select item.DistributedPackage.ID;


                // Distinct ensures that a row matched by several rules is canceled once.
                IEnumerable<int> cancelItems = updateItems0.Concat(updateItems1).Concat(updateItems2).Concat(updateItems3).Distinct();

                /*
                 * Cancel packages which are not needed
                 */
                ICollection<int> updatedContentServerIDs = null;
                if (cancelItems.Any())
                {
                    // ToArray fixes the ID set before the update; the returned server IDs are kept
                    // for notification.
                    CancelDistributedPackages(cancelItems.ToArray(), out updatedContentServerIDs);
                }

                if (insertItems.Any())
                {
                    // New rows start as Allocated, so the distribute step below can send them in
                    // this same pass if their server has a time block and is in its frame.
                    AddDistributedPackages(insertItems);
                }

                /*
                 * Update distributed packages revision
                 */
                Dictionary<int, int> revisions0 = rightItems.ToDictionary(x => x.DistributedPackage.ID, x => x.AllocatedPackage.PackageRevision);
                // Together the two maps give each row the revision it should now carry: the
                // allocated revision for rightItems and the catalog revision for leftItems.
                Dictionary<int, int> revisions1 = leftItems.ToDictionary(x => x.DistributedPackage.ID, x => x.Package.Revision);

                // Keys cannot collide, because leftItems come only from IDs that are not in
                // joinContentServers.
                Dictionary<int, int> revisions = revisions0.Concat(revisions1).ToDictionary(x => x.Key, x => x.Value);

                if (revisions.Any())
                {
                    // The new revisions are written with Allocated as the state argument.
                    UpdateDistributedPackages(revisions);
                }

                // Only the out-of-frame rows go back from Canceling to Allocated; because
                // Canceling is the required state, a row that the cancel did not move is left
                // alone. Union drops duplicate IDs.
                IEnumerable<int> transitionItems = updateItems1.Union(updateItems3);

                if (transitionItems.Any())
                {
                    UpdateDistributedPackageStates(transitionItems, PackageDistributionState.Canceling, PackageDistributionState.Allocated);
                }

                // The filter selects Allocated rows, which include those added or returned earlier
                // in this pass.
                var contentServerFilter = new DistributedPackageFilter
                {
                    State = PackageDistributionState.Allocated
                };

                // At most the first 1000 Allocated rows are considered in each pass; the rest
                // remain for later passes.
                ListResult<DistributedPackage> cancelingDistributedPackages = packageDistributionDataAccess.ListDistributedPackages(contentServerFilter, null, 0, 1000);


                /*
                 * Distribute all distributed packages which are in the current timeframe
                 */
                IEnumerable<int> distributeItems = from item in cancelingDistributedPackages.Items
                    join contentServer in contentServers on item.ContentServerID equals contentServer.Key
                    where distributedPackageAnalyzer.IsInDistributionTimeFrame(currentTime, contentServer.Value)
                    select item.ID;

                ICollection<int> updateContentServerIDs = null;
                if (distributeItems.Any())
                {
                    // Allocated rows whose server is inside its time frame move to Sequenced; rows
                    // of servers with no time-block entry are dropped by the join.
                    DistributeDistributedPackages(distributeItems, out updateContentServerIDs, PackageDistributionState.Sequenced);
                }

                // Both the distribute and the cancel results are resolved against the Allocated
                // list, so a server reported by the cancel gets a name only if it also has a row
                // in that list.
                contentServerNames = ResolveContentServerNames(cancelingDistributedPackages.Items, updateContentServerIDs, updatedContentServerIDs);
            }

            if (contentServerNames != null)
            {
                // Notification starts after the lock is released.
                NotifyContentServers(contentServerNames);
            }
        }

        /// <summary>
        /// Cancels the distributed packages.
        /// </summary>
        /// <param name="ids">The ids.</param>
        /// <param name="contentServerIDs">The content server ids.</param>
        private bool CancelDistributedPackages(IEnumerable<int> ids, out ICollection<int> contentServerIDs)
        {
            // Rows already in Canceling are also in the source set.
            PackageDistributionState sourceState = PackageDistributionState.Sequenced | PackageDistributionState.Postponed | PackageDistributionState.Canceling | PackageDistributionState.Forced | PackageDistributionState.Distributing;
            PackageDistributionState targetState = PackageDistributionState.Canceling;

            int count = packageDistributionDataAccess.UpdateDistributedPackageState(ids, sourceState, targetState, null, out contentServerIDs);

            // True only when every distinct ID was updated; for example, ids {4, 4, 7} need a
            // count of 2.
            return count == ids.Distinct().Count();
        }

        /// <summary>
        /// Adds the distributed packages.
        /// </summary>
        /// <param name="allocatedPackages">The allocated packages.</param>
        private ICollection<int> AddDistributedPackages(IEnumerable<AllocatedPackage> allocatedPackages)
        {
            PackageDistributionState packageDistributionState = PackageDistributionState.Allocated;

            // New rows are inserted as Allocated, and the data access returns their IDs.
            return packageDistributionDataAccess.AddDistributedPackages(allocatedPackages, packageDistributionState);
        }

        /// <summary>
        /// Updates the distributed packages.
        /// </summary>
        /// <param name="revisions">The revisions.</param>
        private bool UpdateDistributedPackages(IDictionary<int, int> revisions)
        {
            PackageDistributionState packageDistributionState = PackageDistributionState.Allocated;

            int count = packageDistributionDataAccess.UpdateDistributedPackages(revisions, packageDistributionState);

            // True when the update count equals the number of revision entries.
            return count == revisions.Count;
        }

        /// <summary>
        /// Updates the distributed package states.
        /// </summary>
        /// <param name="ids">The ids.</param>
        /// <param name="requiredState">State of the required.</param>
        /// <param name="newState">The new state.</param>
        private bool UpdateDistributedPackageStates(IEnumerable<int> ids, PackageDistributionState requiredState, PackageDistributionState newState, string errorMessage = null)
        {
            ICollection<int> contentServerIDs;
            // The server IDs from the update are discarded, so this path notifies no server.
            int count = packageDistributionDataAccess.UpdateDistributedPackageState(ids, requiredState, newState, errorMessage, out contentServerIDs);
            Log.DebugFormat("Updated {0} distributed package states.", count);

            // Compares against distinct IDs, so repeated IDs do not make the result false.
            return count == ids.Distinct().Count();
        }

        /// <summary>
        /// Distributes the distributed packages.
        /// </summary>
        /// <param name="ids">The ids.</param>
        /// <param name="contentServerIDs">The content server ids.</param>
        /// <param name="newState">The new state.</param>
        private bool DistributeDistributedPackages(IEnumerable<int> ids, out ICollection<int> contentServerIDs, PackageDistributionState newState)
        {
            // Rows in these states may be sent; newState is Forced for a manual Distribute and
            // Sequenced for AddDistributedPackages and the background pass.
            PackageDistributionState requiredState = PackageDistributionState.Allocated | PackageDistributionState.Sequenced | PackageDistributionState.Canceled | PackageDistributionState.Failed | PackageDistributionState.Canceling;

            Log.DebugFormat("DistributeDistributedPackages: {0}. NewState: {1}", string.Join(", ", ids), newState);

            // ids is enumerated in the log call, in the update and in the count, so a deferred
            // query passed in is evaluated each time.
            return packageDistributionDataAccess.UpdateDistributedPackageState(ids, requiredState, newState, null, out contentServerIDs) == ids.Distinct().Count();
        }

        /// <summary>
        /// Deletes the distributed packages.
        /// </summary>
        /// <param name="ids">The ids.</param>
        public bool DeleteDistributedPackages(IEnumerable<int> ids)
        {
            // Reads all rows and checks only those whose ID is listed; unknown IDs are ignored,
            // and a single allocated row blocks the whole call with NetCimBusinessException.
            if (ListDistributedPackages(null, null, 0, int.MaxValue).Items.Where(x => ids.Contains(x.ID)).All(x => !x.IsAllocated))
            {
                return DeleteDistributedPackagesInternal(ids);
            }
            throw new NetCimBusinessException("AllocatedDistributedPackagesCanNotBeDeleted");
        }

        /// <summary>
        /// Deletes the distributed packages internal.
        /// </summary>
        /// <param name="ids">The ids.</param>
        private bool DeleteDistributedPackagesInternal(IEnumerable<int> ids)
        {
            int count = packageDistributionDataAccess.DeleteDistributedPackages(ids);

            // True when every distinct ID was deleted.
            return count == ids.Distinct().Count();
        }

        /// <summary>
        /// Notifies the content servers.
        /// </summary>
        /// <param name="contentServerNames">The content server names.</param>
        private void NotifyContentServers(IEnumerable<string> contentServerNames)
        {
            // One task is started per name and none is awaited, so the caller returns before any
            // refresh completes.
            foreach (string contentServerName in contentServerNames)
            {
                // Each task captures its own iteration's name; failures are caught and logged
                // inside the task, so they never reach the caller.
                var task = new Task(() =>
                {
                    try
                    {
                        Log.DebugFormat("Notify content server '{0}'", contentServerName);
                        // Connects to the server by name on port 80 and asks it to refresh.
                        var contentServerProxy = new ContentServerProxy(contentServerName, 80);
                        contentServerProxy.Refresh();
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Notify content server failed", ex);
                    }
                });

                task.Start();
            }
        }
    }
}
