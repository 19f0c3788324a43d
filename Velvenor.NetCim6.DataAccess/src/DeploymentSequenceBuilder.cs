/*
 * Converts between the DeploymentSequence entity and its model, including the variables and action
 * assignments. Reading sorts these children by their stored order columns; building an entity for
 * insert passes each list position on to the child builders.
 */
using System;
using System.Linq;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.DeploymentSequenceManagement;

namespace Velvenor.NetCim6.DataAccess
{
    internal static class DeploymentSequenceBuilder
    {
        #region Public Methods

        /// <summary>
        /// Variables follow their sort order and action IDs their sequence order.
        /// </summary>
        public static DeploymentSequence CreateDeploymentSequence(Entities.DeploymentSequence entity, int referencedHostGroups)
        {
            // Variables are built from their own stored Value; HostRuntimeDataAccess instead
            // prefers a host-specific value.
            var variables = new UniqueNamingList<AbstractVariable>();
            variables.AddRange(entity.Variable.OrderBy(x => x.SortOrder).Select(x => VariableBuilder.CreateVariable(x, x.Value)));
            // No Distinct is applied, so an action assigned twice appears twice in
            // DeploymentActionIDs. ReferencedHostGroups is taken from the caller rather than from
            // the entity.
            return new DeploymentSequence()
            {
                Name = entity.Name,
                Description = entity.Description,
                VirtualOSVersionID = entity.VirtualOSVersionID,
                UnattendXml = entity.UnattendXml,
                Variables = variables,
                DeploymentActionIDs = entity.ActionAssignment.OrderBy(x => x.SequenceOrder).Select(x => x.ActionID).ToList(),
                ID = entity.ID,
                CreationTime = entity.CreationTime,
                ReferencedHostGroups = referencedHostGroups
            };
        }

        /// <summary>
        /// Builds an unsaved sequence entity: ID is left unset and a blank description becomes
        /// null. Null variable or action lists leave those collections unset.
        /// </summary>
        public static Entities.DeploymentSequence CreateDeploymentSequenceEntity(IDeploymentSequenceAttributes attributes)
        {
            var entity = new Entities.DeploymentSequence()
            {
                VirtualOSVersionID = attributes.VirtualOSVersionID,
                Name = attributes.Name,
                Description = string.IsNullOrWhiteSpace(attributes.Description) ? null : attributes.Description,
                UnattendXml = attributes.UnattendXml,
                CreationTime = DateTime.UtcNow
            };
            if (attributes.Variables != null)
            {
                entity.Variable = attributes.Variables.Select((x, i) => VariableBuilder.CreateVariableEntity(x, i)).ToList();
            }
            if (attributes.DeploymentActionIDs != null)
            {
                // The index becomes SequenceOrder: action IDs [12, 5, 12] give assignments (12,
                // 0), (5, 1) and (12, 2), which CreateDeploymentSequence reads back in that order.
                entity.ActionAssignment = attributes.DeploymentActionIDs.Select((x, i) => CreateActionAssignmentEntity(x, i)).ToList();
            }
            return entity;
        }

        public static Entities.ActionAssignment CreateActionAssignmentEntity(int actionID, int sequenceOrder)
        {
            return new Entities.ActionAssignment() { ActionID = actionID, SequenceOrder = sequenceOrder };
        }

        #endregion
    }
}
