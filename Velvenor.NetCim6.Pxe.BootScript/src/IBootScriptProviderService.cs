namespace Velvenor.NetCim6.Pxe.BootScript
{
    using System.IO;
    using System.ServiceModel;
    using System.ServiceModel.Web;

    /// <summary>
    /// Service interface.
    /// </summary>
    [ServiceContract]
    public interface IBootScriptProviderService
    {
        /// <summary>
        /// Returns bootscript for the specified machine and action.
        /// </summary>
        /// <param name="u">target machine to boot.</param>
        /// <param name="a">action to deal with.</param>
        /// <returns>stream containing response.</returns>
        [OperationContract]
        [WebGet]
        Stream Get(string u, string a);
    }
}
