namespace Velvenor.NetCim6.Entities
{
    using System.Data.Entity;
    using System.Data.Entity.Core.Objects;
    using System.Data.Entity.Infrastructure;

    /// <summary>
    /// Provides the <see cref="NetCimEntities"/> class partial definition.
    /// </summary>
    /// <remarks>
    /// Additional method for calling stored procedures.
    /// </remarks>
    public partial class NetCimEntities
    {
        #region Public Methods

        /// <summary>
        /// On the action config changed.
        /// </summary>
        public virtual int OnActionConfigChanged()
        {
            // ExecuteFunction runs the imported function of the same name from the model; the
            // returned int is the affected-row count the provider reports.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("OnActionConfigChanged");
        }

        /// <summary>
        /// On the deployment sequence config changed.
        /// </summary>
        public virtual int OnDeploymentSequenceConfigChanged()
        {
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("OnDeploymentSequenceConfigChanged");
        }

        /// <summary>
        /// On the driver collection config changed.
        /// </summary>
        public virtual int OnDriverCollectionConfigChanged()
        {
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("OnDriverCollectionConfigChanged");
        }

        /// <summary>
        /// On the hardware type config changed.
        /// </summary>
        public virtual int OnHardwareTypeConfigChanged()
        {
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("OnHardwareTypeConfigChanged");
        }

        /// <summary>
        /// On the host config changed.
        /// </summary>
        public virtual int OnHostConfigChanged()
        {
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("OnHostConfigChanged");
        }

        /// <summary>
        /// On the host group config changed.
        /// </summary>
        public virtual int OnHostGroupConfigChanged()
        {
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("OnHostGroupConfigChanged");
        }

        /// <summary>
        /// On the package config changed.
        /// </summary>
        public virtual int OnPackageConfigChanged()
        {
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("OnPackageConfigChanged");
        }

        /// <summary>
        /// On the virtual os config changed.
        /// </summary>
        public virtual int OnVirtualOSConfigChanged()
        {
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("OnVirtualOSConfigChanged");
        }

        /// <summary>
        /// On the virtual os version config changed.
        /// </summary>
        public virtual int OnVirtualOSVersionConfigChanged()
        {
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("OnVirtualOSVersionConfigChanged");
        }

        /// <summary>
        /// Cleanups the log entries.
        /// </summary>
        /// <param name="maxAgeLogEntryDebug">The max age log entry debug.</param>
        /// <param name="maxAgeLogEntryInfoWarnErrorFatal">The max age log entry info warn error fatal.</param>
        public virtual int CleanupLogEntries(int? maxAgeLogEntryDebug, int? maxAgeLogEntryInfoWarnErrorFatal)
        {
            // A null argument still needs a typed parameter; typing it as int lets a database NULL
            // reach the procedure.
            ObjectParameter maxAgeLogEntryDebugParam = maxAgeLogEntryDebug.HasValue ?
                new ObjectParameter("maxAgeLogEntryDebug", maxAgeLogEntryDebug) : new ObjectParameter("maxAgeLogEntryDebug", typeof(int));

            // The same null handling as for the debug age applies to the second age limit.
            ObjectParameter maxAgeLogEntryInfoWarnErrorFatalParam = maxAgeLogEntryInfoWarnErrorFatal.HasValue ?
                new ObjectParameter("maxAgeLogEntryInfoWarnErrorFatal", maxAgeLogEntryInfoWarnErrorFatal) : new ObjectParameter("maxAgeLogEntryInfoWarnErrorFatal", typeof(int));

            // The names of both parameters must match the function import in the model exactly.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("CleanupLogEntries", maxAgeLogEntryDebugParam, maxAgeLogEntryInfoWarnErrorFatalParam);
        }

        /// <summary>
        /// Cleanups the packages.
        /// </summary>
        /// <param name="maxAgePackageNotReferenced">The max age package not referenced.</param>
        public virtual ObjectResult<string> CleanupPackages(int? maxAgePackageNotReferenced)
        {
            ObjectParameter maxAgePackageNotReferencedParam = maxAgePackageNotReferenced.HasValue ?
                new ObjectParameter("maxAgePackageNotReferenced", maxAgePackageNotReferenced) : new ObjectParameter("maxAgePackageNotReferenced", typeof(int));

            // The result has to be enumerated or disposed before other commands run on this
            // context.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<string>("CleanupPackages", maxAgePackageNotReferencedParam);
        }

        #endregion
    }
}
