using Velvenor.NetCim6.Common.HostManagement;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// Offers methods for the creation of hosts.
    /// </summary>
    internal static class HostBuilder
    {
        /// <summary>
        /// Creates a <see cref="Entities.Host"/> with the passed <see cref="IHostAttributes"/>.
        /// </summary>
        /// <param name="attributes">The attributes on the basis of which the <see cref="Entities.Host"/> should be created.</param>
        /// <param name="variableValues">The ids of the variables and their corresponding values which should be allocated to the host.</param>
        /// <returns>The created <see cref="Entities.Host"/>.</returns>
        public static Entities.Host CreateHostEntity(IHostAttributes attributes, IDictionary<int, string> variableValues)
        {
            // One timestamp is shared so the host and all its variable values get the same
            // creation time.
            var now = DateTime.UtcNow;
            return new Entities.Host
            {
                Name = attributes.Name,
                BiosGuid = attributes.BiosGuid,
                HostGroupID = attributes.HostGroupID,
                HardwareTypeID = attributes.HardwareTypeID,
                VariableValue = CreateVariableValueEntities(variableValues, now),
                ConfigChanged = true,
                CreationTime = now
            };
        }

        /// <summary>
        /// Creates a <see cref="Host"/> with the passed <see cref="Entities.Host"/>.
        /// </summary>
        /// <param name="entity">The entity on the basis of which the <see cref="Host"/> should be created.</param>
        /// <returns>The created <see cref="Host"/>.</returns>
        public static Host CreateHost(Entities.Host entity)
        {
            // Reads the HostJob, HostGroup, HardwareType and VariableValue navigations, plus
            // Variable on each value. These must be loaded or lazily loadable while the context is
            // alive, or a null navigation throws.
            return new Host()
            {
                Name = entity.Name,
                BiosGuid = entity.BiosGuid,
                HostGroupID = entity.HostGroupID,
                HardwareTypeID = entity.HardwareTypeID,
                VariableAllocations = CreateVariableAllocations(entity.VariableValue),
                ID = entity.ID,
                ConfigChanged = entity.ConfigChanged,
                CreationTime = entity.CreationTime,
                ReferencedHostJobs = entity.HostJob.Count,
                HostState = (HostState)entity.State,
                HostGroupName = entity.HostGroup.Name,
                HardwareTypeName = entity.HardwareType.Name
            };
        }

        /// <summary>
        /// Creates a <see cref="Entities.VariableValue"/>.
        /// </summary>
        /// <param name="variableID">The variable ID of the <see cref="Entities.VariableValue"/>.</param>
        /// <param name="value">The value of the <see cref="Entities.VariableValue"/>.</param>
        /// <param name="creationTime">The creation time of the <see cref="Entities.VariableValue"/>.</param>
        /// <returns>The created <see cref="Entities.VariableValue"/>.</returns>
        public static Entities.VariableValue CreateVariableValueEntity(int variableID, string value, DateTime creationTime)
        {
            return new Entities.VariableValue()
            {
                VariableID = variableID,
                Value = value,
                CreationTime = creationTime
            };
        }

        /// <summary>
        /// Creates a host sequence name.
        /// </summary>
        /// <param name="prefix">The prefix.</param>
        /// <param name="hostName">Name of the host.</param>
        /// <param name="suffix">The suffix.</param>
        /// <returns>The created host sequence name.</returns>
        public static string CreateHostSequenceName(string prefix, string hostName, string suffix)
        {
            // The parts are joined without a separator, and a null part becomes empty. For
            // example, "a-", "pc1" and "-b" give "a-pc1-b".
            return string.Format("{0}{1}{2}", prefix, hostName, suffix);
        }

        /// <summary>
        /// Creates a collection of <see cref="Entities.VariableValue"/>s.
        /// </summary>
        /// <param name="variableValues">The ids of the variables and their corresponding values which should be allocated to the host.</param>
        /// <param name="creationTime">The creation time of the <see cref="Entities.VariableValue"/>s.</param>
        /// <returns>The created <see cref="Entities.VariableValue"/>s.</returns>
        private static ICollection<Entities.VariableValue> CreateVariableValueEntities(IDictionary<int, string> variableValues, DateTime creationTime)
        {
            // There is one entity per dictionary entry, and the keys are unique, so no variable is
            // duplicated.
            return variableValues.Select(x => CreateVariableValueEntity(x.Key, x.Value, creationTime)).ToList();
        }

        /// <summary>
        /// Creates a collection of <see cref="VariableAllocation"/>s.
        /// </summary>
        /// <param name="variableValues">The entities representing the deployed variables.</param>
        /// <returns>The created <see cref="VariableAllocation"/>s.</returns>
        private static ICollection<VariableAllocation> CreateVariableAllocations(ICollection<Entities.VariableValue> variableValues)
        {
            // Each allocation takes its sequence ID from the variable itself, so Variable must be
            // loaded for every value.
            return variableValues.Select(x => new VariableAllocation
            {
                DeploymentSequenceID = x.Variable.DeploymentSequenceID,
                Variable = VariableBuilder.CreateVariable(x.Variable, x.Value)
            }).ToList();
        }
    }
}
