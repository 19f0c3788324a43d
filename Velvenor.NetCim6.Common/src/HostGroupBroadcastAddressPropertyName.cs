/*
 * Each EnumMember without a Value is serialized by its member name, so renaming one of these three
 * members changes the serialized form.
 */
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common
{

  /// <summary>
  /// Corresponds to database-type "HostGroupBroadcastAddressPropertyName".
  /// </summary>
  [DataContract]
  public enum HostGroupBroadcastAddressPropertyName
  {

    [EnumMember]
    HostGroupIDs,


    [EnumMember]
    Enabled,


    [EnumMember]
    UserDefined,

  }

}
