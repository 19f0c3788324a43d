using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using log4net;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.ContentServerManagement;
using Velvenor.NetCim6.Common.HostGroupManagement;
using Velvenor.NetCim6.DataAccess;

namespace Velvenor.NetCim6.Core
{
    using ContentServer = Velvenor.NetCim6.Common.ContentServerManagement.ContentServer;

    /// <summary>
    /// Provides management methods for ContentServers. 
    /// </summary>
    internal class ContentServerManager : IInternalContentServerManager
    {
        /// <summary>
        /// Logger is keyed by this class's type, so log4net settings for this class name govern the
        /// entries written by the background delete below.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IContentServerValidation validation;
        private readonly IContentServerDataAccess dataAccess;
        private readonly IRuntimePermissionReader permissionReader;
        private readonly INetworkHelper networkHelper;

        /// <summary>
        /// Initializes a new instance of the <see cref="ContentServerManager"/> class.
        /// </summary>
        /// <param name="contentServerValidation">The ContentServer validation.</param>
        /// <param name="contentServerDataAccess">The ContentServer DAC.</param>
        /// <param name="permissionReader">The permission reader.</param>
        /// <param name="networkHelper">The network helper.</param>
        /// <exception cref="System.ArgumentNullException">
        /// contentServerValidation
        /// or
        /// contentServerDataAccess
        /// or
        /// permissionReader
        /// or
        /// networkHelper
        /// </exception>
        public ContentServerManager(IContentServerValidation contentServerValidation, IContentServerDataAccess contentServerDataAccess, IRuntimePermissionReader permissionReader, INetworkHelper networkHelper)
        {
            // All four collaborators are checked before any field is set, so a half-built manager
            // is never created.
            if (contentServerValidation == null)
            {
                throw new ArgumentNullException("contentServerValidation");
            }
            if (contentServerDataAccess == null)
            {
                throw new ArgumentNullException("contentServerDataAccess");
            }
            if (permissionReader == null)
            {
                throw new ArgumentNullException("permissionReader");
            }

            if (networkHelper == null)
            {
                throw new ArgumentNullException("networkHelper");
            }

            this.validation = contentServerValidation;
            this.dataAccess = contentServerDataAccess;
            this.permissionReader = permissionReader;
            this.networkHelper = networkHelper;
        }
        /// <summary>
        /// Occurs when a ContentServer will be deleted.
        /// </summary>
        /// <remarks>
        /// A synchron event will be called to notify all registered event receivers
        /// about an upcoming deletion a ContentServer.
        /// </remarks>
        public event DeleteContentServerHandler OnDeleteContentServer;


        /// <summary>
        /// Returns ContentServers which met the given filter settings.
        /// </summary>
        /// <param name="filter">Filter settings that specifies which ContentServers should be listed.</param>
        /// <param name="orderDefinitions">The order definitions.</param>
        /// <param name="skip">The number of ContentServers to skip (order is specified by orderDefinitions)e.</param>
        /// <param name="take">The number or ContentServers to take.</param>
        /// <returns>
        /// A ListResult containing the items as well as the total number of existing items and the number of matching (filtered) items.
        /// </returns>
        public ListResult<ContentServer> ListContentServers(ContentServerFilter filter = null, IEnumerable<OrderDefinition<ContentServerPropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
        {
            try
            {
                // Only NetCimDataAccessException passes through unchanged; any other exception,
                // including other NetCimException types, becomes a generic NetCimException.
                return dataAccess.ListContentServers(permissionReader, filter, orderDefinitions, skip, take);
            }
            catch (NetCimDataAccessException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }
        /// <summary>
        /// Returns a specific ContentServer.
        /// </summary>
        /// <param name="id">The unique identifier of the ContentServer.</param>
        /// <returns>
        /// The ContentServer, if found; otherwise, throws Exception.
        /// </returns>
        public ContentServer GetContentServer(int id)
        {
            try
            {
                // Validation runs first, so a non-positive or unknown id fails with a business
                // error before the data access is asked for the record.
                validation.ValidateGetContentServer(id);

                return dataAccess.GetContentServer(permissionReader, id);
            }
            catch (NetCimException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }

        /// <summary>
        /// Adds a new ContentServer.
        /// </summary>
        /// <param name="attributes">The ContentServer's attributes.</param>
        /// <returns>
        /// The unique identifier of the newly created ContentServer.
        /// </returns>
        public int AddContentServer(ContentServerAttributes attributes)
        {
            try
            {
                // Validation checks the license limit before the attributes, so a full license is
                // reported even when the attributes are also invalid.
                validation.ValidateAddContentServer(attributes);

                return dataAccess.AddContentServer(attributes);
            }
            catch (NetCimException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }

        /// <summary>
        /// updates settings for an existing ContentServer.
        /// </summary>
        /// <param name="id">The unique identifier of the ContentServer.</param>
        /// <param name="attributes">The ContentServer's attributes.</param>
        /// <returns>
        /// <c>true</c> if the ContentServer was updated; otherwise, <c>false</c>.
        /// </returns>
        public bool UpdateContentServer(int id, ContentServerAttributes attributes)
        {
            // A null check happens before the try block, so a null argument surfaces as
            // ArgumentNullException and is not wrapped in NetCimException.
            if (attributes == null)
            {
                throw new ArgumentNullException("attributes");
            }
            try
            {
                validation.ValidateUpdateContentServer(id, attributes);

                return dataAccess.UpdateContentServer(id, attributes);
            }
            catch (NetCimException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }

        /// <summary>
        /// Deletes an existing ContentServer.
        /// </summary>
        /// <param name="id">The unique identifier of the ContentServer.</param>
        public void DeleteContentServer(int id)
        {
            try
            {
                // This method never deletes the record itself; it validates and then notifies
                // subscribers. The row is removed only when CompleteDeleteContentServer is called.
                validation.ValidateDeleteContentServer(id);

                // With no subscriber attached, the call validates and then returns without
                // anything being deleted.
                if (OnDeleteContentServer != null)
                {
                    // Handlers run synchronously on the caller's thread; a NetCimException from a
                    // handler propagates as is, and any other exception is wrapped.
                    OnDeleteContentServer(id);
                }
            }
            catch (NetCimException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new NetCimException("An unexpected exception occurred.", ex);
            }
        }

        /// <summary>
        /// Completes the delete ContentServer operation.
        /// </summary>
        /// <param name="id">The identifier.</param>
        public void CompleteDeleteContentServer(int id)
        {
            // The delete runs on a separate task and the method returns at once, so the caller
            // never sees whether it succeeded; failures appear only in the log.
            Task task = new Task(() =>
            {
                try
                {
                    // No validation is repeated here; this relies on DeleteContentServer having
                    // validated the same id beforehand.
                    dataAccess.DeleteContentServer(id);
                }
                catch (Exception ex)
                {
                    // Every exception is swallowed after logging, so an unobserved faulting task
                    // cannot bring down the hosting service.
                    Log.Error("Complete delete ContentServer failed", ex);
                    // catch all exceptions to avoid termination of service
                }
            });
            task.Start();
        }

        /// <summary>
        /// Checks if ContentServer is online.
        /// </summary>
        /// <param name="ids">The unique identifiers of the ContentServers.</param>
        /// <returns>A map of ContentServer IDs as keys and online states as values.</returns>
        public IDictionary<int, bool> CheckContentServersOnline(IEnumerable<int> ids)
        {
            if (ids == null)
            {
                throw new ArgumentNullException("ids");
            }

            try
            {
                // Every requested id starts out as false, so an id whose server does not answer
                // still appears in the result. Duplicate ids make ToDictionary throw
                // ArgumentException, which is wrapped below.
                var map = ids.ToDictionary(key => key, value => false);
                // The sequence is enumerated a second time here, so a lazily computed sequence is
                // evaluated twice.
                foreach (int id in ids)
                {
                    // Servers are fetched and pinged one after another, so the total time grows
                    // with the number of ids. A failure on any id aborts the whole call with no
                    // partial map.
                    ContentServer contentServer = dataAccess.GetContentServer(permissionReader, id);
                    // The server is pinged by its InternalName, so that name must resolve on the
                    // network from this machine.
                    var hasPing = networkHelper.Ping(contentServer.InternalName);
                    if (hasPing)
                        map[id] = true;
                }
                return map;
            }
            catch (NetCimException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Unlike the other methods, this one also logs before wrapping the exception.
                Log.Error("An unexpected exception occurred while checking if content servers are online.", ex);
                throw new NetCimException("An unexpected exception occurred while checking if content servers are online.", ex);
            }
        }        
    }
}
