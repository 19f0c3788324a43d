/*
 * Declares validation for deployment sequence operations: get and delete check only an id, add
 * checks attributes, and update checks an id together with new attributes.
 */
using Velvenor.NetCim6.Common.DeploymentSequenceManagement;

namespace Velvenor.NetCim6.Core.DeploymentSequenceManagement
{
    internal interface IDeploymentSequenceValidation
    {
        void ValidateGetDeploymentSequence(int id);
        void ValidateAddDeploymentSequence(DeploymentSequenceAttributes attributes);
        void ValidateUpdateDeploymentSequence(int id, DeploymentSequenceAttributes attributes);
        void ValidateDeleteDeploymentSequence(int id);
    }
}
