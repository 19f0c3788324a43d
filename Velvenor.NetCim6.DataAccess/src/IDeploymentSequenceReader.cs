/*
 * Declares the read side for deployment sequences: paged listing, lookup by ID, existence and name
 * checks, and a check of assignments between sequences and hosts.
 */
using System;
using System.Collections.Generic;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.DeploymentSequenceManagement;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// Read contract for deployment sequences.
    /// </summary>
    public interface IDeploymentSequenceReader
    {
        ListResult<DeploymentSequence> ListDeploymentSequences(DeploymentSequenceFilter filter = null, IEnumerable<OrderDefinition<DeploymentSequencePropertyName>> orderDefinitions = null, int skip = 0, int take = 1000);
        DeploymentSequence GetDeploymentSequence(int id);
        bool DeploymentSequenceExists(int id);
        bool DeploymentSequencesExist(IEnumerable<int> ids, out ICollection<int> unknownDeploymentSequenceIDs);
        bool DeploymentSequenceNameExists(string name, int? idToExclude = null);
        /// <summary>
        /// The out parameter reports the checked pairs of sequence and host IDs for which no
        /// assignment exists, each as a Tuple of two ints.
        /// </summary>
        bool AreDeploymentSequencesAssignedToHosts(IEnumerable<int> deploymentSequenceIDs, IEnumerable<int> hostIDs, out IEnumerable<Tuple<int, int>> notExistingAssignments);
    }
}
