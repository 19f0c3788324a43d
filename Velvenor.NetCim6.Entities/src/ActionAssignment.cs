/*
 * Joins an action to a deployment sequence. SequenceOrder places the action among that sequence's
 * assignments, and the two ID fields carry the keys for the navigations below.
 */
namespace Velvenor.NetCim6.Entities
{
    using System;
    
    public partial class ActionAssignment
    {
        public int ID { get; set; }
        public int DeploymentSequenceID { get; set; }
        public int ActionID { get; set; }
        public int SequenceOrder { get; set; }
    
        public virtual Action Action { get; set; }
        public virtual DeploymentSequence DeploymentSequence { get; set; }
    }
}
