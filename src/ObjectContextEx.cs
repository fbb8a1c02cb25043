using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Linq;

namespace Talmevik.EFExtension
{
    public static class ObjectContextEx
    {
        /// <summary>
        /// All entities of T in the context's entity set, read from the store. Returned as
        /// IEnumerable so callers' filters run in memory.
        /// </summary>
        public static IEnumerable<T> GetObjectList<T>(this ObjectContext context) where T : EntityObject
        {
            return context.CreateObjectSet<T>();
        }

        /// <summary>
        /// The objects tracked in the given states. Relationship entries carry no entity and give
        /// null here; callers drop them with OfType.
        /// </summary>
        public static IEnumerable<object> GetAllEntities(this ObjectContext context, EntityState state)
        {
            return context.ObjectStateManager.GetObjectStateEntries(state).Select(entry => entry.Entity);
        }
    }
}
