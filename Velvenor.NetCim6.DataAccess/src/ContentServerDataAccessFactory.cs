using Velvenor.NetCim6.Common;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// A factory class to provide a data access instance for content server data access.
    /// </summary>
    public class ContentServerDataAccessFactory
    {
        /// <summary>
        /// Create the data access instance.
        /// </summary>
        /// <returns>The content server data access instance.</returns>
        public static IContentServerDataAccess CreateContentServerDataAccess()
        {
            // Each call returns a new instance; the class holds no per-instance state, since every
            // method opens its own context.
            return new ContentServerDataAccess();
        }
    }
}
