/*
 * Copies every single-valued relationship of one entity from another by entity key, so references
 * point to the same targets without loading them; collection ends are skipped.
 */
using System.Data.Entity.Core.Objects.DataClasses;

namespace Talmevik.EFExtension
{
    public static class EntityWithRelationshipEx
    {
        public static void ApplyReferencePropertyChanges(this IEntityWithRelationships oldEntity, IEntityWithRelationships newEntity)
        {
            foreach (var relatedEnd in oldEntity.RelationshipManager.GetAllRelatedEnds())
            {
                // Copy N : 1, 
                //      1 : 1
                EntityReference rt = relatedEnd as EntityReference;
                if (rt != null)
                {
                    EntityReference value = newEntity.RelationshipManager.GetRelatedEnd(rt.RelationshipName, rt.TargetRoleName) as EntityReference;
                    // The new entity must have the same relationship and target role as the old
                    // one.
                    rt.EntityKey = value.EntityKey;
                }
            }
        }
    }
}
