/*
 * Converts between the Action entity and the DeploymentAction model. One method builds the read
 * model from a loaded entity with its package and assignments; the other builds a new, unsaved
 * entity for insert from attributes and a package ID.
 */
using System.Linq;
using Velvenor.NetCim6.Common.DeploymentActionManagement;

namespace Velvenor.NetCim6.DataAccess
{
    internal static class DeploymentActionBuilder
    {
        #region Public Methods

        /// <summary>
        /// The referenced sequences are counted from the entity's action assignments.
        /// </summary>
        public static DeploymentAction CreateDeploymentAction(Entities.Action entity)
        {
            // Each sequence counts once however often it uses the action: assignments to sequences
            // 4, 4 and 9 give 2.
            return new DeploymentAction()
            {
                Name = entity.Name,
                Description = entity.Description,
                RebootAfterExecution = entity.RebootAfterExecution,
                PowerShellCodeBlock = entity.PowerShellCodeBlock,
                ID = entity.ID,
                Package = PackageBuilder.CreatePackage(entity.Package),
                CreationTime = entity.CreationTime,
                ReferencedDeploymentSequences = entity.ActionAssignment.Select(x => x.DeploymentSequenceID).Distinct().Count(),
                PackageDistributionState = entity.PackageDistributionState.GetPackageDistributionSummaryState()
            };
        }

        public static Entities.Action CreateDeploymentActionEntity(IDeploymentActionAttributes attributes, string packageID)
        {
            // ID is left unset, so callers read it only after saving. A blank or whitespace
            // description is stored as null, and CreationTime is the UTC time of this call.
            return new Entities.Action()
            {
                Name = attributes.Name,
                Description = string.IsNullOrWhiteSpace(attributes.Description) ? null : attributes.Description,
                RebootAfterExecution = attributes.RebootAfterExecution,
                PowerShellCodeBlock = attributes.PowerShellCodeBlock,
                PackageID = packageID,
                CreationTime = System.DateTime.UtcNow
            };
        }

        #endregion
    }
}
