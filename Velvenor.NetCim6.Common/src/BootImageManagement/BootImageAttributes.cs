/*
 * Holds the user-editable name and description of a boot image, with DataAnnotations limits whose
 * messages are ErrorCode strings. KnownType lets a BootImage be serialized where this base type is
 * declared.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.BootImageManagement
{
  [DataContract]
  [KnownType(typeof (BootImage))]
  public class BootImageAttributes : IBootImageAttributes
  {

    #region Properties

    /// <summary>
    /// Required rejects a null, empty or whitespace-only name, and a name over 255 characters also
    /// fails; both rules report InvalidBootImageName.
    /// </summary>
    [Required(ErrorMessage = "InvalidBootImageName")]
    [StringLength(255, ErrorMessage = "InvalidBootImageName")]
    [DataMember]
    public string Name { get; set; }


    [StringLength(4000, ErrorMessage = "InvalidDescription")]
    [DataMember]
    public string Description { get; set; }

    #endregion

    #region Object Handling

    // Equals()
    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }
        BootImageAttributes otherBootImage = obj as BootImageAttributes;
      if (otherBootImage == null)
        {
            return false;
        }
        // string.Compare returns 0 for two nulls, so unset fields still match. When obj is a
        // BootImage, only these two fields are compared.
        return string.Compare(otherBootImage.Name, Name) == 0 &&
               string.Compare(otherBootImage.Description, Description) == 0;
    }

    // GetHashCode()
    public override int GetHashCode()
    {
        return (Name != null ? Name.GetHashCode() : 0) ^
               (Description != null ? Description.GetHashCode() : 0);
    }

    #endregion

  }

}
