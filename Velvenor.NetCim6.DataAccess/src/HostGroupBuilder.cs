using System.Linq;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HostGroupManagement;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// A builder for creating instances of <see cref="HostGroup"/> and <see cref="Entities.HostGroup"/>.
    /// </summary>
    internal static class HostGroupBuilder
    {
        /// <summary>
        /// Creates an instance of <see cref="HostGroup"/>.
        /// </summary>
        /// <param name="entity">An instance of <see cref="Entities.HostGroup"/> that is to be used.</param>
        /// <param name="referencedHostGroupPermissions">The number of host group permissions that reference the host group.</param>
        /// <returns>An instance of <see cref="HostGroup"/>.</returns>
        public static HostGroup CreateHostGroup(Entities.HostGroup entity, int referencedHostGroupPermissions)
        {
            var hostGroup = new HostGroup
                            {
                                Name = entity.Name,
                                Description = entity.Description,
                                NativeBootEnabled = entity.NativeBootEnabled,
                                BootMenuTimeout = entity.BootMenuTimeout,
                                HostPassword = new HashValue() { NewValue = string.Empty, OverwriteExistingValue = false },
                                ContentServerIDs = entity.ContentServerAssignment.OrderBy(x => x.PriorityOrder).Select(x => x.ContentServerID).ToList(),
                                DeploymentSequenceAssignments = entity.DeploymentSequenceAssignment.OrderBy(x => x.BootOrder).Select(x => CreateDeploymentSequenceAssignment(x)).ToList()
                            };
            hostGroup.ID = entity.ID;
            hostGroup.HostPasswordHash = entity.HostPassword;
            hostGroup.CreationTime = entity.CreationTime;
            hostGroup.ReferencedHosts = entity.Host.Count;
            hostGroup.ReferencedHostGroupPermissions = referencedHostGroupPermissions;
            hostGroup.HostGroupState = (HostGroupState)entity.State;
            return hostGroup;
        }

        /// <summary>
        /// Creates an instance of <see cref="Entities.HostGroup"/>.
        /// </summary>
        /// <param name="attributes">An instance of <see cref="IHostGroupAttributes"/> that is to be used.</param>
        /// <returns>An instance of <see cref="Entities.HostGroup"/>.</returns>
        public static Entities.HostGroup CreateHostGroupEntity(IHostGroupAttributes attributes)
        {
            var entity =  new Entities.HostGroup
            {
                Name = attributes.Name,
                Description = attributes.Description,
                NativeBootEnabled = attributes.NativeBootEnabled,
                BootMenuTimeout = attributes.BootMenuTimeout,
                HostPassword = attributes.HostPassword.GetHashedValue(),
                ContentServerAssignment = CreateContentServerAssignmentEntities(attributes.ContentServerIDs),
                DeploymentSequenceAssignment = CreateDeploymentSequenceAssignmentEntities(attributes.DeploymentSequenceAssignments),
                CreationTime = System.DateTime.UtcNow
            };

            return entity;
        }

        /// <summary>
        /// Creates an instance of <see cref="Entities.ContentServerAssignment"/>.
        /// </summary>
        /// <param name="contentServerID">The ID of the content server to reference.</param>
        /// <param name="priorityOrder">The priority value that is to be used.</param>
        /// <returns>An instance of <see cref="Entities.ContentServerAssignment"/>.</returns>
        public static Entities.ContentServerAssignment CreateContentServerAssignmentEntity(int contentServerID, int priorityOrder)
        {
            var entity = new Entities.ContentServerAssignment
                         {
                             ContentServerID = contentServerID,
                             PriorityOrder = priorityOrder
                         };

            return entity;
        }

        /// <summary>
        /// Creates an instance of <see cref="Entities.DeploymentSequenceAssignment"/>.
        /// </summary>
        /// <param name="assignment">An instance of <see cref="DeploymentSequenceAssignment"/> that is to be used.</param>
        /// <param name="bootOrder">The boot order value that is to be used.</param>
        /// <returns>An instance of <see cref="Entities.DeploymentSequenceAssignment"/>.</returns>
        public static Entities.DeploymentSequenceAssignment CreateDeploymentSequenceAssignmentEntity(DeploymentSequenceAssignment assignment, int bootOrder)
        {
            var entity = new Entities.DeploymentSequenceAssignment
                         {
                             DeploymentSequenceID = assignment.DeploymentSequenceID,
                             AutoRecoveryEnabled = assignment.AutoRecoveryEnabled,
                             BootOrder = bootOrder,
                             HostNamePrefix = assignment.HostNamePrefix,
                             HostNameSuffix = assignment.HostNameSuffix,
                             DataPartitionDriveLetter = assignment.DataPartitionDriveLetter == null || assignment.DataPartitionDriveLetter == ' ' ? null : assignment.DataPartitionDriveLetter.ToString(),
                             DataPartitionSize = assignment.DataPartitionSize
                         };

            return entity;
        }

        /// <summary>
        /// Creates instances of <see cref="Entities.ContentServerAssignment"/>.
        /// </summary>
        /// <param name="contentServerIDs">The IDs of the content servers to reference.</param>
        /// <returns>Instances of <see cref="Entities.ContentServerAssignment"/>.</returns>
        private static System.Collections.Generic.ICollection<Entities.ContentServerAssignment> CreateContentServerAssignmentEntities(System.Collections.Generic.IList<int> contentServerIDs)
        {
            var entities = new System.Collections.Generic.List<Entities.ContentServerAssignment>();

            var priorityOrder = 0;
            foreach (var contentServerID in contentServerIDs)
            {
                var entity = CreateContentServerAssignmentEntity(contentServerID, priorityOrder);
                entities.Add(entity);
                
                priorityOrder++;
            }

            return entities;
        }

        /// <summary>
        /// Creates instances of <see cref="Entities.DeploymentSequenceAssignment"/>.
        /// </summary>
        /// <param name="deploymentSequenceAssignments">The deployment sequence assignments to reference.</param>
        /// <returns>Instances of <see cref="Entities.DeploymentSequenceAssignment"/>.</returns>
        private static System.Collections.Generic.ICollection<Entities.DeploymentSequenceAssignment> CreateDeploymentSequenceAssignmentEntities(System.Collections.Generic.IList<DeploymentSequenceAssignment> deploymentSequenceAssignments)
        {
            var entities = new System.Collections.Generic.List<Entities.DeploymentSequenceAssignment>();

            var bootOrder = 0;
            foreach (var assignment in deploymentSequenceAssignments)
            {
                var entity = CreateDeploymentSequenceAssignmentEntity(assignment, bootOrder);
                entities.Add(entity);
                
                bootOrder++;
            }

            return entities;
        }

        /// <summary>
        /// Creates an instance of <see cref="DeploymentSequenceAssignment"/>.
        /// </summary>
        /// <param name="entity">An instance of <see cref="Entities.DeploymentSequenceAssignment"/> that is to be used.</param>
        /// <returns>An instance of <see cref="DeploymentSequenceAssignment"/>.</returns>
        private static DeploymentSequenceAssignment CreateDeploymentSequenceAssignment(Entities.DeploymentSequenceAssignment entity)
        {
            var assignment = new DeploymentSequenceAssignment
                             {
                                 DeploymentSequenceID = entity.DeploymentSequenceID,
                                 AutoRecoveryEnabled = entity.AutoRecoveryEnabled,
                                 HostNamePrefix = entity.HostNamePrefix,
                                 HostNameSuffix = entity.HostNameSuffix,
                                 DataPartitionDriveLetter = string.IsNullOrEmpty(entity.DataPartitionDriveLetter) ? (char?)null : entity.DataPartitionDriveLetter[0],
                                 DataPartitionSize = entity.DataPartitionSize
                             };

            return assignment;
        }
    }
}
