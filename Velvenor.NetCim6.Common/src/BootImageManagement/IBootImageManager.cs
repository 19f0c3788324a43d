/*
 * WCF service contract for listing, reading, adding, updating and deleting boot images, and for
 * marking one as the default. Every operation declares WcfFaultMessage as its typed fault, so a
 * client can receive server errors as FaultException<WcfFaultMessage>.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace Velvenor.NetCim6.Common.BootImageManagement
{
    [ServiceContract(Namespace = "http://deploy.example/netcim6/server")]
    public interface IBootImageManager
    {
        #region CRUD
        /// <summary>
        /// Filter and ordering default to null, skip to 0 and take to 1000. WCF metadata does not
        /// carry C# default values, so generated proxies must pass every argument.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        ListResult<BootImage> ListBootImages
        (
            BootImageFilter filter = null,
            IEnumerable<OrderDefinition<BootImagePropertyName>> orderDefinitions = null,
            int skip = 0,
            int take = 1000
        );

        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        BootImage GetBootImage(int id);

        /// <summary>
        /// isDefault and packageID are optional for direct callers and default to false and null.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        int AddBootImage(BootImageAttributes attributes, bool isDefault = false, string packageID = null);

        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        bool SetBootImageAsDefault(int id);

        /// <summary>
        /// isDefault defaults to false, so a caller that omits it still sends false; a bool cannot
        /// mean "leave as is".
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        bool UpdateBootImage(int id, BootImageAttributes attributes, bool isDefault = false);

        /// <summary>
        /// params lets callers list ids inline; a call with no ids sends an empty array.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WcfFaultMessage))]
        void DeleteBootImages(params int[] ids);
        #endregion
    }
}
