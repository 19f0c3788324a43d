using System;
using Velvenor.NetCim6.Common.ContentServerManagement;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// Maps between the stored content server row and the ContentServer model, in both directions.
    /// </summary>
    internal static class ContentServerBuilder
    {
        #region Public Methods

        /// <summary>
        /// The business time definition is set only when both times are stored.
        /// </summary>
        public static ContentServer CreateContentServer(Entities.ContentServer entity, int referencedHostGroups)
        {
            // If only one of the two business times is stored, the definition reads back as null
            // and the lone time is dropped.
            return new ContentServer()
            {
                InternalName = entity.InternalName,
                InternalSslEnabled = entity.InternalSslEnabled,
                ExternalName = entity.ExternalName,
                ExternalSslEnabled = entity.ExternalSslEnabled,
                Description = entity.Description,
                BusinessTimeDefinition = entity.BusinessStartTime.HasValue && entity.BusinessEndTime.HasValue
                    ? new BusinessTimeDefinition { StartTime = entity.BusinessStartTime.Value, EndTime = entity.BusinessEndTime.Value }
                    : null,
                ID = entity.ID,
                CreationTime = entity.CreationTime,
                ReferencedHostGroups = referencedHostGroups,
                PackageDistributionState = entity.PackageDistributionState.GetPackageDistributionSummaryState()
            };
        }

        /// <summary>
        /// The ID is not set here. CreationTime is taken in UTC at build time.
        /// </summary>
        public static Entities.ContentServer CreateContentServerEntity(IContentServerAttributes attributes)
        {
            // A null definition stores both business times as null, so it reads back as null.
            var businessTimeDefinition = attributes.BusinessTimeDefinition;
            return new Entities.ContentServer()
            {
                InternalName = attributes.InternalName,
                InternalSslEnabled = attributes.InternalSslEnabled,
                ExternalName = attributes.ExternalName,
                ExternalSslEnabled = attributes.ExternalSslEnabled,
                Description = attributes.Description,
                BusinessStartTime = businessTimeDefinition?.StartTime,
                BusinessEndTime = businessTimeDefinition?.EndTime,
                CreationTime = DateTime.UtcNow
            };
        }

        #endregion
    }
}
