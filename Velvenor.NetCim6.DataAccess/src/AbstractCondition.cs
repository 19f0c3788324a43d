namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// Base for filter conditions rendered as dynamic LINQ strings; an empty result means no
    /// filter.
    /// </summary>
    abstract class AbstractCondition
    {
        #region Public Methods

        /// <summary>
        /// Converts the AbstractCondition to a string.
        /// Returns an empty string if there are no conditions.
        /// </summary>
        /// <returns>A string of the AbstractCondition.</returns>
        public abstract string ToConditionString();

        #endregion
    }
}
