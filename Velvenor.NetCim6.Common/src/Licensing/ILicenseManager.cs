/*
 * Declares the WCF contract that returns the server's license information, and the edition kinds,
 * which serialize by member name because each member carries EnumMember.
 */
namespace Velvenor.NetCim6.Common.Licensing
{
	using System.Runtime.Serialization;
	using System.ServiceModel;

	[ServiceContract(Namespace = "http://vendor.example/netcim6/server")]
	public interface ILicenseManager
	{
		[OperationContract]
		[FaultContract(typeof(WcfFaultMessage))]
		LicenseInfo GetLicenseInfo();
	}

	[DataContract]
	public enum EditionType
	{
		[EnumMember]
		Standard,
		[EnumMember]
		Professional,
		[EnumMember]
		Enterprise,
		[EnumMember]
		Lite,
		[EnumMember]
		Server,
	}
}
