namespace Velvenor.NetCim6.Entities
{
    /// <summary>
    /// Provides the <see cref="EntitiesFactory"/> class.
    /// </summary>
    public static class EntitiesFactory
    {
        #region Public Static Methods

        /// <summary>
        /// Creates the net CIM entities.
        /// </summary>
        /// <returns>A new instance of the <see cref="NetCimEntities"/> class.</returns>
        public static NetCimEntities CreateNetCimEntities()
        {
            // Returns a new context for each call, and the caller owns it and must dispose it.
            return new NetCimEntities();
        }

        #endregion
    }
}
