/*
 * Binds a variable to a deployment sequence by its ID, with attribute checks on both, and compares
 * allocations by sequence ID and variable.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using Velvenor.NetCim6.Common.DeploymentSequenceManagement;

namespace Velvenor.NetCim6.Common.HostManagement
{
    [DataContract]
    public class VariableAllocation
    {
        /// <summary>
        /// The value's text must match in full, so 7 passes while 0 and -1 fail.
        /// </summary>
        [RegularExpression(@"^[1-9]\d*", ErrorMessage = ErrorCode.InvalidDeploymentSequenceID)]
        [DataMember]
        public int DeploymentSequenceID { get; set; }

        [Required(ErrorMessage = ErrorCode.InvalidVariableAllocation)]
        [DataMember]
        public AbstractVariable Variable { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            VariableAllocation param = obj as VariableAllocation;

            if (param == null)
                return false;

            // Two null variables are equal, and a null on the other side alone gives false.
            // Otherwise the other object's Variable.Equals decides.
            if (param.DeploymentSequenceID == DeploymentSequenceID
                && ((param.Variable == null && Variable == null) ||
                   (param.Variable != null && param.Variable.Equals(Variable))))
                return true;

            else
                return false;
        }

        public override int GetHashCode()
        {
            int code =
              DeploymentSequenceID.GetHashCode()
              ^ (Variable != null ? Variable.GetHashCode() : 0);

            return code;
        }
    }
}
