using log4net;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HostJobManagement;
using Velvenor.NetCim6.Entities;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Dynamic.Core;
using HostJob = Velvenor.NetCim6.Common.HostJobManagement.HostJob;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// Provides methods for read and write access of <see cref="HostJob"/>s.
    /// </summary>
    internal class HostJobDataAccess : IHostJobDataAccess
    {
        /// <summary>
        /// The logger for <see cref="HostJobDataAccess"/>.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The permission reader.
        /// </summary>
        private readonly IRuntimePermissionReader permissionReader;

        /// <summary>
        /// Initializes a new instance of the <see cref="HostJobDataAccess"/> class.
        /// </summary>
        /// <param name="permissionReader">The permission reader.</param>
        public HostJobDataAccess(IRuntimePermissionReader permissionReader)
        {
            this.permissionReader = permissionReader;
        }

        /// <summary>
        /// Lists <see cref="HostJob"/>s with the specified parameters.
        /// </summary>
        /// <param name="filter">The filter. Can be null.</param>
        /// <param name="orderDefinitions">The definitions for ordering the result list. Can be null.</param>
        /// <param name="skip">The number of items that should be skipped.</param>
        /// <param name="take">The number of items that should be taken. 0 means all.</param>
        /// <returns>The matching items and statistics.</returns>
        /// <exception cref="NetCimDataAccessException">Thrown if an error occurs.</exception>
        public ListResult<HostJob> ListHostJobs(HostJobFilter filter = null, IEnumerable<OrderDefinition<HostJobPropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
        {
            // Paging: skip and take are applied after filtering and ordering, so the counts
            // describe the whole permitted set, not the page.
            Log.Debug("List host jobs.");

            try
            {
                using (var context = EntitiesFactory.CreateNetCimEntities())
                {
                    IQueryable<Entities.HostJob> query = null;
                    var conditionString = HostJobListingHelper.Instance.CreateConditionString(filter);
                    var orderString = HostJobListingHelper.Instance.CreateOrderingString(orderDefinitions);
                    var countFiltered = 0;
                    var countTotal = 0;
                    // Every query below starts from this set, so both counts and items only cover
                    // jobs the current user may see.
                    var permittedEntities = this.permissionReader.GetAccessibleHostJobs(context);

                    if (!string.IsNullOrEmpty(conditionString))
                    {
                        // The condition and ordering strings are parsed by System.Linq.Dynamic at
                        // runtime, so a bad property name fails only here and surfaces as a
                        // NetCimDataAccessException.
                        query = permittedEntities
                            .Where(conditionString)
                            .OrderBy(orderString);
                        // The total count is taken before the filter and the filtered count after
                        // it. Each Count() is its own database round trip.
                        countTotal = permittedEntities.Count();
                        countFiltered = query.Count();
                    }
                    else
                    {
                        // With no filter the two counts are equal, so one query is saved.
                        query = permittedEntities.OrderBy(orderString);
                        countTotal = query.Count();
                        countFiltered = countTotal;
                    }

                    // Skip and Take need an ordered query under Entity Framework, which is why
                    // OrderBy is always applied above. Include loads Host because the builder
                    // reads Host.Name. The first ToList runs the query before mapping, since the
                    // builder cannot be translated to SQL.
                    var result = query
                        .Include(x => x.Host)
                        .Skip(skip)
                        .Take(take == 0 ? int.MaxValue : take)
                        .ToList()
                        .Select(x => HostJobBuilder.CreateHostJob(x))
                        .ToList();

                    Log.DebugFormat("{0} host jobs listed.", result.Count);
                    return new ListResult<HostJob>
                    {
                        Items = result,
                        NumItemsFiltered = countFiltered,
                        NumItemsTotal = countTotal
                    };
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error while reading host jobs.", ex);
                throw new NetCimDataAccessException("Error while reading host jobs.", ex);
            }
        }

        /// <summary>
        /// Gets the host job with the specified id.
        /// </summary>
        /// <param name="id">The ID of the host job.</param>
        /// <returns>The matching host job.</returns>
        /// <exception cref="NetCimDataAccessException">Thrown if an error occurs.</exception>
        public HostJob GetHostJob(int id)
        {
            Log.DebugFormat("Get host job with id '{0}'.", id);

            try
            {
                using (var context = EntitiesFactory.CreateNetCimEntities())
                {
                    // Mapping happens inside the using block so Host can still be loaded before
                    // the context is disposed.
                    return HostJobBuilder.CreateHostJob(this.GetHostJobEntity(id, context));
                }
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Error while reading host job.", ex);
                throw new NetCimDataAccessException("Error while reading host job.", ex);
            }
        }

        /// <summary>
        /// Adds new <see cref="HostJob"/>s with the specified parameters.
        /// </summary>
        /// <param name="hostJobs">The host jobs which should be added.</param>
        /// <exception cref="ArgumentNullException">Thrown if the specified parameter is null.</exception>
        /// <exception cref="NetCimDataAccessException">Thrown if an error occurs.</exception>
        public void AddHostJobs(IEnumerable<HostJob> hostJobs)
        {
            if (hostJobs == null)
            {
                throw new ArgumentNullException("hostJobs");
            }

            // An empty sequence is rejected. Note that hostJobs is enumerated several times, so a
            // lazy sequence is evaluated once per call.
            if (hostJobs.Count() <= 0)
            {
                throw new ArgumentException("hostJobs");
            }

            Log.DebugFormat("Add new host jobs. Count: '{0}'", hostJobs.Count());

            try
            {
                using (var context = EntitiesFactory.CreateNetCimEntities())
                {
                    // This is a deferred projection. AddRange enumerates it once, and the Count in
                    // the log below builds fresh entities again without touching the context.
                    var addedHostJobs = hostJobs.Select(x => HostJobBuilder.CreateHostJobEntity(x));
                    context.HostJob.AddRange(addedHostJobs);
                    // Any nonzero number of written rows counts as success. The exception thrown
                    // here is caught below and wrapped again.
                    if (context.SaveChanges() <= 0)
                    {
                        throw new NetCimDataAccessException("Number of written objects must be greater than 0.");
                    }

                    Log.DebugFormat("Host jobs added. Count: '{0}'", addedHostJobs.Count());
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error while adding host jobs.", ex);
                throw new NetCimDataAccessException("Error while adding host jobs.", ex);
            }
        }

        /// <summary>
        /// Updates the states of the host jobs with the specified ids.
        /// </summary>
        /// <param name="ids">The ids of the host jobs.</param>
        /// <param name="hostJobState">The new host job state.</param>
        /// <exception cref="ArgumentNullException">Thrown if the specified parameter is null.</exception>
        /// <exception cref="NetCimDataAccessException">Thrown if an error occurs.</exception>
        public void UpdateHostJobStates(IEnumerable<int> ids, HostJobState hostJobState)
        {
            if (ids == null)
            {
                throw new ArgumentNullException("ids");
            }

            Log.DebugFormat("Update host job states. IDs: '{0}'. Goal State: '{1}'", string.Join(", ", ids), hostJobState.ToString());

            try
            {
                using (var context = EntitiesFactory.CreateNetCimEntities())
                {
                    // Ids the user cannot see are silently skipped. A mismatch is only logged, and
                    // duplicate ids also cause a mismatch.
                    var hostJobsToUpdate = this.permissionReader.GetAccessibleHostJobs(context).Where(job => ids.Contains(job.ID));
                    if (ids.Count() != hostJobsToUpdate.Count())
                    {
                        Log.Warn("Update of host job status: The number of ids and host jobs are not equal.");
                    }

                    foreach (var hostJob in hostJobsToUpdate)
                    {
                        // LastState keeps the previous value, so only one step of history is
                        // stored.
                        hostJob.LastState = hostJob.State;
                        hostJob.State = (int)hostJobState;
                    }

                    context.SaveChanges();
                }
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Error while update of host job states.", ex);
                throw new NetCimDataAccessException("Error while update of host job states.", ex);
            }
        }

        /// <summary>
        /// Determines whether the host job with the specified id exists.
        /// </summary>
        /// <param name="id">The ID.</param>
        /// <returns>True if the host job exists.</returns>
        public bool HostJobExists(int id)
        {
            Log.DebugFormat("Check if host job with id '{0}' exists.", id);

            // The check is exactly 1, which holds because a single id can match at most one row.
            var exists = this.GetExistingIDs(new int[] { id }).Count() == 1;
            Log.DebugFormat("Host job with id '{0}' {1}.", id, exists ? "exists" : "does not exist");
            return exists;
        }

        /// <summary>
        /// Determines whether the host jobs with the specified ids exist.
        /// </summary>
        /// <param name="ids">The host job ID.</param>
        /// <param name="unknownHostJobIDs">The unknown host job IDs.</param>
        /// <returns>True if all host jobs exist.</returns>
        public bool HostJobsExist(IEnumerable<int> ids, out ICollection<int> unknownHostJobIDs)
        {
            // The ids are de-duplicated first, so repeated ids do not make the count comparison
            // fail. There is no null check, so a null argument throws here unwrapped.
            ids = ids.Distinct();

            bool hostJobsExist;
            var existingHostJobIDs = this.GetExistingIDs(ids);
            // Existence is judged against accessible jobs only, so an existing but hidden job
            // counts as unknown.
            if (existingHostJobIDs.Count == ids.Count())
            {
                Log.Debug("All host jobs are existing.");
                hostJobsExist = true;
                unknownHostJobIDs = new List<int>();
            }
            else
            {
                Log.Debug("Not all host jobs are existing.");
                hostJobsExist = false;
                unknownHostJobIDs = ids.Except(existingHostJobIDs).ToList();
            }

            return hostJobsExist;
        }

        /// <summary>
        /// Determines if the host jobs with the specified ids are in defined states.
        /// </summary>
        /// <param name="ids">The host job IDs.</param>
        /// <param name="validStates">The valid states.</param>
        /// <param name="hostJobsWithInvalidStates">The ids of the host jobs which are not in the valid states.</param>
        /// <returns>True if the host jobs are in defined states.</returns>
        /// <exception cref="NetCimDataAccessException">Thrown if an error occurs.</exception>
        public bool HostJobsAreInStates(IEnumerable<int> ids, IEnumerable<HostJobState> validStates, out ICollection<int> hostJobsWithInvalidStates)
        {
            Log.Debug("Check if host jobs are in defined states.");

            try
            {
                // States are compared as ints because the entity stores State as an int.
                var definedStates = validStates.Select(x => (int)x);
                using (var context = EntitiesFactory.CreateNetCimEntities())
                {
                    var definedHostJobs = this.permissionReader.GetAccessibleHostJobs(context)
                        .Where(job => ids.Contains(job.ID) && definedStates.Contains(job.State))
                        .Select(job => job.ID);
                    // definedHostJobs is still a query, so Count() and the Except below each run
                    // it against the database.
                    Log.DebugFormat("{0} of {1} host jobs are existing and in defined states.", definedHostJobs.Count(), ids.Count());

                    // Ids that are missing, hidden, or in another state all count as invalid.
                    // Duplicate input ids collapse under Except.
                    hostJobsWithInvalidStates = ids.Except(definedHostJobs).ToList();
                    return hostJobsWithInvalidStates.Count == 0;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error while checking if host jobs are in defined states.", ex);
                throw new NetCimDataAccessException("Error while checking if host jobs are in defined states.", ex);
            }
        }

        /// <summary>
        /// Updates host jobs to be pushed.
        /// </summary>
        /// <param name="ids">The host job IDs.</param>
        /// <exception cref="ArgumentNullException">Thrown if the specified parameter is null.</exception>
        /// <exception cref="NetCimDataAccessException">Thrown if an error occurs.</exception>
        public void JobPushedToHost(IEnumerable<int> ids)
        {
            if (ids == null)
            {
                throw new ArgumentNullException("ids");
            }

            Log.DebugFormat("Setting pushed to host. IDs: '{0}'.", string.Join(", ", ids));

            try
            {
                using (var context = EntitiesFactory.CreateNetCimEntities())
                {
                    // As with the state update, ids outside the accessible set are skipped and
                    // only a warning is logged.
                    var hostJobsToUpdate = this.permissionReader.GetAccessibleHostJobs(context)
                        .Where(job => ids.Contains(job.ID));
                    if (ids.Count() != hostJobsToUpdate.Count())
                    {
                        Log.Warn("Setting wol packet sent: The number of ids and host jobs are not equal.");
                    }

                    foreach (var hostJob in hostJobsToUpdate)
                    {
                        // Only the flag is set; State is left unchanged.
                        hostJob.PushedToHost = true;
                    }

                    context.SaveChanges();
                }
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Error while setting pushed to host.", ex);
                throw new NetCimDataAccessException("Error while setting pushed to host.", ex);
            }
        }

        /// <summary>
        /// Gets the host job entity with the specified id.
        /// </summary>
        /// <param name="id">The ID of the host job.</param>
        /// <param name="context">The database context.</param>
        /// <returns>The matching entity.</returns>
        private Entities.HostJob GetHostJobEntity(int id, NetCimEntities context)
        {
            // SingleOrDefault relies on ID being unique. A job that does not exist and one that is
            // not accessible give the same error.
            var result = this.permissionReader.GetAccessibleHostJobs(context).SingleOrDefault(job => job.ID == id);
            if (result == null)
            {
                var errorMessage = string.Format("Host job with id '{0}' does not exist or is not accessible.", id);
                Log.Error(errorMessage);
                throw new NetCimDataAccessException(errorMessage);
            }

            return result;
        }

        /// <summary>
        /// Gets the IDs of all existing host jobs.
        /// </summary>
        /// <param name="ids">The IDs of host jobs in the database.</param>
        /// <returns>The IDs of all existing host jobs.</returns>
        /// <exception cref="NetCimDataAccessException">Thrown if an error occurs.</exception>
        private ICollection<int> GetExistingIDs(IEnumerable<int> ids)
        {
            Log.Debug("Check which host job ids are existing.");

            try
            {
                using (var context = EntitiesFactory.CreateNetCimEntities())
                {
                    // The ids sequence is turned into a SQL IN list. Only ids that are present and
                    // accessible are returned.
                    var existingHostJobIDs = this.permissionReader.GetAccessibleHostJobs(context).Where(job => ids.Contains(job.ID)).Select(job => job.ID).ToList();
                    Log.DebugFormat("{0} of {1} host jobs are existing.", existingHostJobIDs.Count, ids.Count());

                    return existingHostJobIDs;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error while checking which host job ids are existing.", ex);
                throw new NetCimDataAccessException("Error while checking which host job ids are existing.", ex);
            }
        }
    }
}
