/*
 * Gives ObjectQuery a typed Include: the property path from the lambda is joined with dots, so
 * q.Include(x => x.Order.Customer) passes "Order.Customer" to the string Include; the NoUpdate
 * flag plays no part here.
 */
using System;
using System.Data.Entity.Core.Objects;
using System.Collections.Generic;

using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace Talmevik.EFExtension
{
    public static class ObjectQueryExtension
    {
        public static ObjectQuery<T> Include<T>(this ObjectQuery<T> query, Expression<Func<T, object>> path)
        {
            List<ExtendedPropertyInfo> members = new List<ExtendedPropertyInfo>();
            EntityFrameworkHelper.CollectRelationalMembers(path, members);
            StringBuilder includePath = new StringBuilder();
            string dot = "";
            foreach (var pi in members)
            {
                includePath.Append(dot);
                includePath.Append(pi.PropertyInfo.Name);
                dot = ".";
            }

            return query.Include(includePath.ToString());
        }
    }
}
