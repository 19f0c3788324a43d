using Velvenor.NetCim6.Common.HostJobManagement;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// Offers methods for the creation of host jobs.
    /// </summary>
    internal static class HostJobBuilder
    {
        /// <summary>
        /// Creates a <see cref="HostJob"/> with the passed <see cref="Entities.HostJob"/>.
        /// </summary>
        /// <param name="entity">The entity on the basis of which the <see cref="HostJob"/> should be created.</param>
        /// <returns>The created <see cref="HostJob"/>.</returns>
        public static HostJob CreateHostJob(Entities.HostJob entity)
        {
            // Reads entity.Host.Name, so the Host navigation must be loaded or lazily loadable
            // before the context is disposed. The numeric Type and State are cast straight to the
            // enums without a range check.
            return new HostJob
            {
                ID = entity.ID,
                HostID = entity.HostID,
                HostName = entity.Host.Name,
                Name = entity.Name,
                Type = (HostJobType)entity.Type,
                WakeOnLanEnabled = entity.WakeOnLanEnabled,
                MulticastEnabled = entity.MulticastEnabled,
                Rebuild = entity.Rebuild,
                AvailableTime = entity.AvailableTime,
                State = (HostJobState)entity.State,
                DeploymentSequencesToRecover = CreateDeploymentSequencesToRecover(entity.Arguments),
                CreationTime = entity.CreationTime,
                Shutdown = entity.ShutdownEnabled
            };
        }

        /// <summary>
        /// Creates a <see cref="Entities.HostJob"/> with the passed <see cref="HostJob"/>.
        /// </summary>
        /// <param name="hostJob">The host job on the basis of which the <see cref="Entities.HostJob"/> should be created.</param>
        /// <returns>The created <see cref="Entities.HostJob"/>.</returns>
        public static Entities.HostJob CreateHostJobEntity(HostJob hostJob)
        {
            // The ID is left unset so the database assigns it on save. State and LastState both
            // start at 1, whatever State the passed job carries.
            return new Entities.HostJob
            {
                HostID = hostJob.HostID,
                Name = hostJob.Name,
                Type = (int)hostJob.Type,
                WakeOnLanEnabled = hostJob.WakeOnLanEnabled,
                MulticastEnabled = hostJob.MulticastEnabled,
                Rebuild = hostJob.Rebuild,
                AvailableTime = hostJob.AvailableTime,
                State = 1,      // Pending
                LastState = 1,  // Pending
                Arguments = hostJob.DeploymentSequencesToRecover != null ? CreateArguments(hostJob.DeploymentSequencesToRecover.ToList()) : string.Empty,
                CreationTime = DateTime.UtcNow,
                ShutdownEnabled = hostJob.Shutdown
            };
        }

        /// <summary>
        /// Creates the collection of deployment sequence ids which should be recovered with the passed arguments string.
        /// </summary>
        /// <param name="arguments">The arguments as json string.</param>
        /// <returns>The collection of deployment sequence ids which should be recovered.</returns>
        private static ICollection<int> CreateDeploymentSequencesToRecover(string arguments)
        {
            // Only null or an empty string yields an empty list. Any other value is handed to the JSON parser, and a
            // stored "null" literal would come back as null, not an empty list.
            if (string.IsNullOrEmpty(arguments))
            {
                return new List<int>();
            }

            return JsonConvert.DeserializeObject<List<int>>(arguments);
        }

        /// <summary>
        /// Creates the arguments string with the passed deployment sequence ids which should be recovered.
        /// </summary>
        /// <param name="deploymentSequencesToRecover">The deployment sequence ids which should be recovered.</param>
        /// <returns>The arguments as json string.</returns>
        private static string CreateArguments(List<int> deploymentSequencesToRecover)
        {
            // A list of ids is written as a JSON array, for example [3,7] for ids 3 and 7, which
            // the reader above parses back into a List<int>.
            return JsonConvert.SerializeObject(deploymentSequencesToRecover);
        }
    }
}
