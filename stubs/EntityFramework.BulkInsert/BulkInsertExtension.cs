// Stands in for EntityFramework.BulkInsert: BulkInsert adds the entities and saves them in the caller's context and transaction.
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace EntityFramework.BulkInsert.Extensions
{
  public static class BulkInsertExtension
  {
    public static void BulkInsert<T>(this DbContext context, IEnumerable<T> entities) where T : class
    {
      var list = entities.ToList();
      // Nothing to write: like the real one, leave the caller's pending changes to its own SaveChanges.
      if (list.Count == 0) return;
      context.Set<T>().AddRange(list);
      context.SaveChanges();
    }
  }
}
