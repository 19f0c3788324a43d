/*
 * Checks requests that add, change, read, delete or reset hosts. Additions first ask the license
 * limit validation whether more hosts are allowed, and then check the attributes. Updates and
 * additions share one attribute check, which covers name and BIOS GUID uniqueness, the host group
 * and hardware type references, and each variable allocation against the deployment sequences
 * found for the host's group. Every failure throws a NetCimBusinessException keyed by the rule,
 * and the checks after it are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.DeploymentSequenceManagement;
using Velvenor.NetCim6.Common.HostManagement;
using Velvenor.NetCim6.DataAccess;

namespace Velvenor.NetCim6.Core.HostManagement
{
    internal class HostValidation : IHostValidation
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IHostReader hostReader;
        private readonly IHostGroupReader hostGroupReader;
        private readonly IHardwareTypeReader hardwareTypeReader;
        private readonly IDeploymentSequenceReader deploymentSequenceReader;
        private readonly ILicenseLimitValidation licenseLimitValidation;

        public HostValidation(IHostReader hostReader, IHostGroupReader hostGroupReader, IHardwareTypeReader hardwareTypeReader, IDeploymentSequenceReader deploymentSequenceReader, ILicenseLimitValidation licenseLimitValidation)
        {
            if (hostReader == null) throw new ArgumentNullException("hostReader");
            if (hostGroupReader == null) throw new ArgumentNullException("hostGroupReader");
            if (hardwareTypeReader == null) throw new ArgumentNullException("hardwareTypeReader");
            if (deploymentSequenceReader == null) throw new ArgumentNullException("deploymentSequenceReader");
            if (licenseLimitValidation == null) throw new ArgumentNullException("licenseLimitValidation");

            this.hostReader = hostReader;
            this.hostGroupReader = hostGroupReader;
            this.hardwareTypeReader = hardwareTypeReader;
            this.deploymentSequenceReader = deploymentSequenceReader;
            this.licenseLimitValidation = licenseLimitValidation;
        }

        public void ValidateGetHost(int id)
        {
            CheckValidID(id);
            CheckIDExists(id);
        }

        /// <summary>
        /// Combines all validations necessary to add a new host.
        /// </summary>
        public void ValidateAddHost(HostAttributes attributes)
        {
            // The license check runs before any attribute check, so a host over the limit is
            // refused even when its attributes are invalid.
            ValidateAddingANumberOfHost(1);

            CheckValidAttributes(attributes);
            CheckAttributes(attributes);
        }


        /// <summary>
        /// This is public so that callers adding several hosts can check the whole count at once.
        /// </summary>
        public void ValidateAddingANumberOfHost(int numberOfHostsToAdd)
        {
            licenseLimitValidation.AssertAddingHostsIsAllowed(numberOfHostsToAdd);
        }


        /// <summary>
        /// Combines all validations necessary to update an existing host.
        /// </summary>
        public void ValidateUpdateHost(int id, HostAttributes attributes)
        {
            CheckValidID(id);
            CheckValidAttributes(attributes);

            CheckIDExists(id);
            CheckAttributes(attributes, id);
        }

        /// <summary>
        /// Validity is checked before existence, so non-positive IDs are reported without a reader
        /// lookup.
        /// </summary>
        public void ValidateDeleteHosts(IEnumerable<int> ids)
        {
            CheckValidIDs(ids);
            CheckIDsExist(ids);
        }

        /// <summary>
        /// Validates resetting the IsConfigChanged flag of the specified hosts.
        /// </summary>
        public void ValidateResetConfigChangedFlag(IEnumerable<int> ids)
        {
            // Only existence is checked here. No separate non-positive ID check runs first.
            CheckIDsExist(ids);
        }

        private static void CheckValidID(int id)
        {
            if (id <= 0)
                throw new NetCimBusinessException("InvalidHostID", id.ToString());
        }

        private static void CheckValidIDs(IEnumerable<int> ids)
        {
            var invalidIDs = ids.Where(id => id <= 0);
            // All non-positive IDs are reported together, separated by commas, for example "0,
            // -4".
            if (invalidIDs.Count() > 0)
                throw new NetCimBusinessException("InvalidHostID", string.Join(", ", invalidIDs));
        }

        private static void CheckValidAttributes(HostAttributes attributes)
        {
            if (attributes.Validate().Any())
                throw new NetCimBusinessException("InvalidHostAttributes");
        }

        private void CheckIDExists(int id)
        {
            if (!hostReader.HostExists(id))
                throw new NetCimBusinessException("UnknownHostID", id.ToString());
        }

        private void CheckIDsExist(IEnumerable<int> ids)
        {
            ICollection<int> unknownIDs;
            // The message lists the unknown IDs the reader returns, not the full input.
            if (!hostReader.HostsExist(ids, out unknownIDs))
                throw new NetCimBusinessException("UnknownHostID", string.Join(", ", unknownIDs));
        }

        private void CheckAttributes(IHostAttributes attributes, int? hostIDExclude = null)
        {
            // On update, hostIDExclude keeps the host's own name and BIOS GUID from counting as
            // duplicates.
            if (hostReader.HostNameExists(attributes.Name, hostIDExclude))
                throw new NetCimBusinessException("HostNameAlreadyExists", attributes.Name);

            if (hostReader.HostBiosGuidExists(attributes.BiosGuid, hostIDExclude))
                throw new NetCimBusinessException("BiosGuidAlreadyExists", attributes.BiosGuid.ToString());

            // The host group must exist before its deployment sequences are looked up for variable
            // allocations below.
            if (!hostGroupReader.HostGroupExists(attributes.HostGroupID))
                throw new NetCimBusinessException("UnknownHostGroupID", attributes.HostGroupID.ToString());

            ICollection<int> unknownIDs;
            // The batch existence API is called with a one-element array, and the message uses the
            // attribute's own ID.
            if (!hardwareTypeReader.CheckHardwareTypeIDsExist(new[] { attributes.HardwareTypeID }, out unknownIDs))
                throw new NetCimBusinessException("UnknownHardwareTypeID", attributes.HardwareTypeID.ToString());

            // A null or empty allocation list skips every variable check.
            if (attributes.VariableAllocations != null && attributes.VariableAllocations.Any())
            {
                var filter = new DeploymentSequenceFilter()
                {
                    HostGroupID = attributes.HostGroupID
                };
                // Only sequences matched by the host group filter are considered, and at most 1000
                // are fetched.
                var existingDeploymentSequences = deploymentSequenceReader.ListDeploymentSequences(filter, null, 0, 1000);

                foreach (var variableAllocation in attributes.VariableAllocations)
                {
                    // An allocation naming a sequence outside the fetched list is reported as
                    // unknown.
                    var deploymentSequence = existingDeploymentSequences.Items.FirstOrDefault(x => x.ID == variableAllocation.DeploymentSequenceID);
                    if (deploymentSequence == null)
                        throw new NetCimBusinessException("UnknownDeploymentSequenceID", variableAllocation.DeploymentSequenceID.ToString());

                    var variableName = variableAllocation.Variable.Name;

                    // Names match ignoring case, so "PORT" finds "Port". If two variables in one
                    // sequence differ only by case, SingleOrDefault throws
                    // InvalidOperationException.
                    var variable = deploymentSequence.Variables.SingleOrDefault(x => x.Name.Equals(variableName, StringComparison.InvariantCultureIgnoreCase));
                    if (variable == null)
                        throw new NetCimBusinessException("UnknownVariableName", variableName);

                    // The type must match exactly, and the message gives the stored name and type,
                    // for example "expected type for variable 'Port' is 'X'".
                    if (variable.VariableType != variableAllocation.Variable.VariableType)
                        throw new NetCimBusinessException("InvalidVariableType", string.Format("expected type for variable '{0}' is '{1}'", variable.Name, variable.VariableType));
                }
            }
        }
    }
}
