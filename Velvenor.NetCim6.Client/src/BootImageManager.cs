/*
 * Wraps a boot image management service and sends each call through AbstractManager, so results
 * pass back unchanged and failures arrive as the client's exception types. The wrapped instance is
 * required at construction and kept for the object's lifetime.
 */
using System;
using System.Collections.Generic;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.BootImageManagement;
using System.Collections;

namespace Velvenor.NetCim6.Client
{
    internal class BootImageManager : AbstractManager, IBootImageManager
    {
        private readonly IBootImageManager manager;

        public BootImageManager(IBootImageManager manager)
        {
            if (manager == null)
                throw new ArgumentNullException("manager");

            this.manager = manager;
        }

        #region IBootImageManager members

        /// <summary>
        /// The lambda passes every argument explicitly, so the defaults declared here are what
        /// reach the wrapped service when a caller omits them.
        /// </summary>
        public int AddBootImage(BootImageAttributes attributes, bool isDefault = false, string packageID = null)
        {
            return ExecuteFunction(() => this.manager.AddBootImage(attributes, isDefault, packageID));
        }

        /// <summary>
        /// The params array is forwarded as one array, so a call with no ids hands the wrapped
        /// service an empty array.
        /// </summary>
        public void DeleteBootImages(params int[] ids)
        {
            ExecuteAction(() => this.manager.DeleteBootImages(ids));
        }

        public BootImage GetBootImage(int id)
        {
            return ExecuteFunction(() => this.manager.GetBootImage(id));
        }

        /// <summary>
        /// With the defaults the request is skip 0, take 1000, so listing more entries means
        /// repeating the call with a larger skip.
        /// </summary>
        public ListResult<BootImage> ListBootImages(BootImageFilter filter = null, IEnumerable<OrderDefinition<BootImagePropertyName>> orderDefinitions = null, int skip = 0, int take = 1000)
        {
            return ExecuteFunction(() => this.manager.ListBootImages(filter, orderDefinitions, skip, take));
        }

        public bool SetBootImageAsDefault(int id)
        {
            return ExecuteFunction(() => this.manager.SetBootImageAsDefault(id));
        }

        public bool UpdateBootImage(int id, BootImageAttributes attributes, bool isDefault = false)
        {
            return ExecuteFunction(() => this.manager.UpdateBootImage(id, attributes, isDefault));
        }

        #endregion
    }
}
