/*
 * Checks requests against deployment sequences before the manager touches storage. Each public
 * method chains private checks in a fixed order: cheap in-memory tests on the ID or attribute
 * object come first, and reader lookups follow. The first failing check throws a
 * NetCimBusinessException whose key names the rule and whose text carries the offending value.
 * Later checks are then skipped. The four injected readers supply existence, name-uniqueness and
 * host group link lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.DeploymentSequenceManagement;
using Velvenor.NetCim6.Common.HostGroupManagement;
using Velvenor.NetCim6.DataAccess;

namespace Velvenor.NetCim6.Core.DeploymentSequenceManagement
{
    internal class DeploymentSequenceValidation : IDeploymentSequenceValidation
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IDeploymentSequenceReader deploymentSequenceReader;
        private readonly IVirtualOSReader virtualOSReader;
        private readonly IDeploymentActionReader deploymentActionReader;
        private readonly IHostGroupReader hostGroupReader;

        public DeploymentSequenceValidation(IDeploymentSequenceReader deploymentSequenceReader, IVirtualOSReader virtualOSReader, IDeploymentActionReader deploymentActionReader, IHostGroupReader hostGroupReader)
        {
            if (deploymentSequenceReader == null) throw new ArgumentNullException("deploymentSequenceReader");
            if (virtualOSReader == null) throw new ArgumentNullException("virtualOSReader");
            if (deploymentActionReader == null) throw new ArgumentNullException("deploymentActionReader");
            if (hostGroupReader == null) throw new ArgumentNullException("hostGroupReader");

            this.deploymentSequenceReader = deploymentSequenceReader;
            this.virtualOSReader = virtualOSReader;
            this.deploymentActionReader = deploymentActionReader;
            this.hostGroupReader = hostGroupReader;
        }

        public void ValidateGetDeploymentSequence(int id)
        {
            // The format check comes first, so a value such as 0 or -3 is rejected without a
            // reader lookup.
            CheckValidID(id);
            CheckIDExists(id);
        }

        public void ValidateAddDeploymentSequence(DeploymentSequenceAttributes attributes)
        {
            CheckValidAttributes(attributes);
            CheckAttributes(attributes);
        }

        public void ValidateUpdateDeploymentSequence(int id, DeploymentSequenceAttributes attributes)
        {
            CheckValidID(id);
            CheckValidAttributes(attributes);

            // Passing the ID excludes this sequence from the name search, so saving it under its
            // own current name does not count as a clash.
            CheckAttributes(attributes, id);
        }

        public void ValidateDeleteDeploymentSequence(int id)
        {
            CheckValidID(id);
            CheckIDExists(id);
            // Delete adds a usage check on top of the existence check, so a sequence still used by
            // a host group cannot be removed.
            CheckDeploymentSequenceIsNotAssignedToHostGroup(id);
        }

        private static void CheckValidID(int id)
        {
            // Zero and negatives fail, so for example -5 raises InvalidDeploymentSequenceID with
            // the text "-5".
            if (id <= 0)
                throw new NetCimBusinessException("InvalidDeploymentSequenceID", id.ToString());
        }

        private static void CheckValidAttributes(DeploymentSequenceAttributes attributes)
        {
            // Validate yields one entry per problem, and any entry at all raises a single generic
            // error that carries no detail about which field failed.
            if (attributes.Validate().Any())
                throw new NetCimBusinessException("InvalidDeploymentSequenceAttributes");
        }

        private void CheckIDExists(int id)
        {
            if (!deploymentSequenceReader.DeploymentSequenceExists(id))
                throw new NetCimBusinessException("UnknownDeploymentSequenceID", id.ToString());
        }

        private void CheckAttributes(IDeploymentSequenceAttributes attributes, int? idToExclude = null)
        {
            // The name must be unique among sequences, leaving out idToExclude when one is given.
            if (deploymentSequenceReader.DeploymentSequenceNameExists(attributes.Name, idToExclude))
                throw new NetCimBusinessException("DeploymentSequenceNameAlreadyExists", attributes.Name);

            if (!virtualOSReader.VirtualOSVersionExists(attributes.VirtualOSVersionID))
                throw new NetCimBusinessException("UnknownVirtualOSID", attributes.VirtualOSVersionID.ToString());

            ICollection<int> invalidDeploymentActionIDs;
            // A null action ID list skips this lookup, while a list with unknown IDs reports the
            // IDs the reader returns, joined by commas, for example "4,9".
            if (attributes.DeploymentActionIDs != null && !deploymentActionReader.DeploymentActionsExist(attributes.DeploymentActionIDs, out invalidDeploymentActionIDs))
                throw new NetCimBusinessException("UnknownDeploymentActionID", string.Join(",", invalidDeploymentActionIDs));
        }

        private void CheckDeploymentSequenceIsNotAssignedToHostGroup(int id)
        {
            var filter = new HostGroupFilter()
                             {
                                 DeploymentSequenceID = id
                             };

            // Only host groups whose DeploymentSequenceID matches are requested, in a page of at
            // most 1000.
            var list = hostGroupReader.ListHostGroups(filter, null, 0, 1000);

            // NumItemsFiltered decides whether the sequence is in use, and the message lists the
            // names of the host groups returned in that page.
            if(list.NumItemsFiltered > 0)
                throw new NetCimBusinessException("DeploymentSequenceIsAssignedToHostGroup", string.Join(", ", list.Items.Select(h => h.Name)));
        }
    }
}
