/*
 * Declares read access to system actions: a filtered, ordered and paged listing, a fetch by ID,
 * existence checks for one or many IDs, and a name check.
 */
using System.Collections.Generic;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.SystemActionManagement;

namespace Velvenor.NetCim6.DataAccess
{
    public interface ISystemActionReader
    {
        ListResult<SystemAction> ListSystemActions(SystemActionFilter filter = null, IEnumerable<OrderDefinition<SystemActionPropertyName>> orderDefinitions = null, int skip = 0, int take = 1000);
        SystemAction GetSystemAction(int id);
        bool IsSystemActionExisting(int id);
        bool AreSystemActionsExisting(IEnumerable<int> ids, out ICollection<int> unknownSystemActionIDs);
        /// <summary>
        /// An ID can be given so that this action is left out of the name check.
        /// </summary>
        bool IsSystemActionNameExisting(string name, int? idToExclude = null);
    }
}
