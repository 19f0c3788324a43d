/*
 * Declares validation for deployment action operations: get and delete by id, add by attributes,
 * and update by id together with new attributes.
 */
using Velvenor.NetCim6.Common.DeploymentActionManagement;

namespace Velvenor.NetCim6.Core
{
    internal interface IDeploymentActionValidation
    {
        void ValidateGetDeploymentAction(int id);
        void ValidateAddDeploymentAction(DeploymentActionAttributes attributes);
        void ValidateUpdateDeploymentAction(int id, DeploymentActionAttributes attributes);
        void ValidateDeleteDeploymentAction(int id);
    }
}
