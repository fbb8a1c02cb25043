/*
 * Finds the entity set an entity belongs to in an ObjectContext, so that a new entity can be added
 * to the right set. An attached entity's key already names its set. Otherwise the conceptual model
 * is searched, first by the root of the entity's type hierarchy and then by its class name, and an
 * empty string is returned when both searches fail.
 */
using System;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Data.Entity.Core.Objects;
using System.Linq;
using System.Data.Entity.Core.Metadata.Edm;

namespace Talmevik.EFExtension
{
    public static class EntityObjectEx
    {
        public static string EntitySetName(this EntityObject entity, ObjectContext context)
        {
            string entitySetName;

            if (entity.EntityKey != null)
            {
                return entity.EntityKey.EntitySetName;
            }

            entitySetName = string.Empty;

            try
            {
                // Sets hold their hierarchy's base type, so an entity of a type Manager derived
                // from Employee matches the Employee set; any failure here is swallowed and left
                // to the fallback.
                entitySetName =
                (from es in context.MetadataWorkspace.GetItemCollection(DataSpace.CSpace)
                    .OfType<EntityContainer>().First().BaseEntitySets
                 where Object.ReferenceEquals(es.ElementType, GetRootType(context, entity))
                 select es.Name).First();
            }
            catch { }

            // if not found try another way.
            if (string.IsNullOrEmpty(entitySetName))
            {
                try
                {
                    string className = entity.GetType().Name;
                    EntityContainer container = context.MetadataWorkspace.GetEntityContainer(context.DefaultContainerName, DataSpace.CSpace);
                    entitySetName =
                        container.BaseEntitySets.Where(meta => meta.ElementType.Name == className).Select(meta => meta.Name).First();
                    return entitySetName; // just return it 
                }
                catch { }
            }
            return entitySetName;
        }

        private static EdmType GetRootType(ObjectContext context, EntityObject entity)
        {
            // The first conceptual type with the CLR class name is taken, then followed up
            // BaseType to the top of its hierarchy.
            EdmType type = context.MetadataWorkspace.GetItemCollection(DataSpace.CSpace)
                .OfType<EdmType>().First(ese => ese.Name == entity.GetType().Name);
            while (type.BaseType != null)
            {
                type = type.BaseType;
            }
            return type;
        }
    }
}
