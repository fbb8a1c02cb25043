using System;
using System.Data.Entity.Core;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Reflection;
using System.Linq.Expressions;
using System.Linq;
using System.Data.Entity.Core.Metadata.Edm;

namespace Talmevik.EFExtension
{
    public static class RelationshipEx
    {
        /// <summary>
        /// Return true if contains entity in related ends
        /// </summary>
        /// <param name="relatedEnd"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static bool Contains(this IRelatedEnd relatedEnd, EntityKey key)
        {
            foreach (var value in relatedEnd)
            {
                if ((value as IEntityWithKey).EntityKey == key) return true;
            }
            return false;
        }

        /// <summary>
        /// Return whether the related end is EntityReference
        /// </summary>
        /// <param name="relatedEnd"></param>
        /// <returns></returns>
        public static bool IsEntityReference(this IRelatedEnd relatedEnd)
        {
            // True only for EntityReference<T>. A non-generic related end type makes
            // GetGenericTypeDefinition throw.
            Type type = relatedEnd.GetType();

            return type.GetGenericTypeDefinition() == typeof(EntityReference<>);
        }

        /// <summary>
        /// return the EntityKey by retriving the EntityKey of EntityReference
        /// </summary>
        /// <param name="relatedEnd"></param>
        /// <returns></returns>
        public static EntityKey GetEntityKey(this IRelatedEnd relatedEnd)
        {
            // Needs an end with a public EntityKey property, such as EntityReference. Otherwise
            // prop is null and the call throws.
            Type type = relatedEnd.GetType();

            // return from property
            PropertyInfo prop = type.GetProperty("EntityKey");
            return (EntityKey)prop.GetValue(relatedEnd, null);
        }

        /// <summary>
        /// Same requirement as GetEntityKey. Only the key is set; no related object is loaded.
        /// </summary>
        public static void SetEntityKey(this IRelatedEnd relatedEnd, EntityKey key)
        {
            Type type = relatedEnd.GetType();

            PropertyInfo prop = type.GetProperty("EntityKey");
            prop.SetValue(relatedEnd, key, null);
        }

        /// <summary>
        /// True only when every end has multiplicity Many. An association with no ends also returns
        /// true.
        /// </summary>
        public static bool IsManyToMany(this AssociationType associationType)
        {
            foreach (var member in associationType.RelationshipEndMembers)
            {
                if (member.RelationshipMultiplicity != RelationshipMultiplicity.Many)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
