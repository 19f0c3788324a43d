/*
 * Records the state of one package revision on one content server, with a state time and any error
 * message.
 */
namespace Velvenor.NetCim6.Entities
{
    using System;
    
    public partial class DistributedPackage
    {
        public int ID { get; set; }
        public string PackageID { get; set; }
        public int Revision { get; set; }
        public int ContentServerID { get; set; }
        public int State { get; set; }
        public System.DateTime StateTime { get; set; }
        public string ErrorMessage { get; set; }
    
        public virtual ContentServer ContentServer { get; set; }
        public virtual Package Package { get; set; }
    }
}
