/*
 * Describes one deployment action: a name, a PowerShell code block, a reboot flag and an optional
 * package reference, all carried over a data contract. Equals compares every field. GetHashCode
 * XORs each field's hash, counting a null text or reference as 0.
 */
using System;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.HostRuntimeManagement
{
    /// <summary>
    /// Configuration of a specific action executed during a deployment.
    /// </summary>
    [Serializable]
    [DataContract]
    public class DeploymentActionConfig
    {
        [DataMember]
        public String Name
        {
            get;
            set;
        }

        [DataMember]
        public String PowerShellCodeBlock
        {
            get;
            set;
        }

        /// <summary>
        /// Boolean indicating a reboot has yet to be executed after the action
        /// was run by the host.
        /// </summary>
        [DataMember]
        public Boolean RebootAfterExecution
        {
            get;
            set;
        }

        [DataMember]
        public PackageReference PackageReference
        {
            get;
            set;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            DeploymentActionConfig dataObj = obj as DeploymentActionConfig;
            if (dataObj == null)
            {
                return false;
            }
          
            // String.Compare matches two null strings and sorts a null before any text. Name and
            // the code block therefore match only when both are null, or both hold text that
            // compares equal under culture-sensitive rules.
            return String.Compare(dataObj.Name, this.Name) == 0 &&
                   String.Compare(dataObj.PowerShellCodeBlock, this.PowerShellCodeBlock) == 0 &&
                   dataObj.RebootAfterExecution == this.RebootAfterExecution &&
                  (dataObj.PackageReference != null && dataObj.PackageReference.Equals(this.PackageReference) ||
                   dataObj.PackageReference == null && this.PackageReference == null);            
        }

        public override int GetHashCode()
        {
            // Each null text or reference contributes 0, and the bool flag adds its own hash.
            return (Name == null ? 0 : Name.GetHashCode()) ^
                (PowerShellCodeBlock == null ? 0 : PowerShellCodeBlock.GetHashCode()) ^
                RebootAfterExecution.GetHashCode() ^ 
                (PackageReference == null ? 0 : PackageReference.GetHashCode());
        }   
    }
}
