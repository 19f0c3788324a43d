/*
 * Holds the editable fields of a deployment action: name, description, reboot flag and PowerShell
 * code block. Its DataAnnotations limits use messages that match ErrorCode strings. KnownType
 * registers DeploymentAction for serialization where this base type is declared.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.DeploymentActionManagement
{
  [DataContract]
  [KnownType(typeof (DeploymentAction))]
  public class DeploymentActionAttributes : IDeploymentActionAttributes
  {

    #region Properties

    /// <summary>
    /// Required rejects a null, empty or whitespace-only name, and a name longer than 255
    /// characters fails with the same message.
    /// </summary>
    [Required(ErrorMessage = "InvalidDeploymentActionName")]
    [StringLength(255, ErrorMessage = "InvalidDeploymentActionName")]
    [DataMember]
    public string Name { get; set; }


    [StringLength(4000, ErrorMessage = "InvalidDescription")]
    [DataMember]
    public string Description { get; set; }


    [DataMember]
    public bool RebootAfterExecution { get; set; }


    /// <summary>
    /// The code block is required but, unlike Name and Description, has no length limit.
    /// </summary>
    [Required(ErrorMessage = "InvalidDeploymentActionPowerShellCodeBlock")]
    [DataMember]
    public string PowerShellCodeBlock { get; set; }

    #endregion

    #region Object Handling

    // Equals()
    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }
        DeploymentActionAttributes otherAttributes = obj as DeploymentActionAttributes;
      if (otherAttributes == null)
        {
            return false;
        }
        // Each string is compared with string.Compare, which is case-sensitive and treats null as
        // equal to null. All four fields must match.
        return string.Compare(otherAttributes.Name, Name) == 0 &&
               string.Compare(otherAttributes.Description, Description) == 0 &&
               otherAttributes.RebootAfterExecution == RebootAfterExecution &&
               string.Compare(otherAttributes.PowerShellCodeBlock, PowerShellCodeBlock) == 0;
    }

    // GetHashCode()
    public override int GetHashCode()
    {
        return (Name != null ? Name.GetHashCode() : 0) ^
               (Description != null ? Description.GetHashCode() : 0) ^
               RebootAfterExecution.GetHashCode() ^
               (PowerShellCodeBlock != null ? PowerShellCodeBlock.GetHashCode() : 0);
    }

    #endregion

  }

}
