/*
 * Helpers for Entity Framework ObjectContext code: a translatable value-in-list predicate, the
 * database server clock, and a reflection-based copy of an entity's scalar properties.
 */
using System;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Collections.Generic;

namespace Talmevik.EFExtension
{
	public static class Ultilities
	{
		public static Expression<Func<TElement, bool>> BuildContainsExpression<TElement, TValue>(Expression<Func<TElement, TValue>> valueSelector, IEnumerable<TValue> values)
		{
			if (valueSelector == null) { throw new ArgumentNullException("valueSelector"); }
			if (values == null) { throw new ArgumentNullException("values"); }
			// Reusing the selector's own parameter lets its body be placed directly in the new
			// lambda.
			ParameterExpression p = valueSelector.Parameters.Single();			
			// With no values the result is a constant-false predicate, since Aggregate would throw
			// on an empty sequence.
			if (!values.Any()) {
			    ParameterExpression e = Expression.Parameter(typeof(TElement), "e");
                return Expression.Lambda<Func<TElement, bool>>(Expression.Constant(false, typeof(bool)), e);
			}

			var equals = values.Select(value => (Expression)Expression.Equal(valueSelector.Body, Expression.Constant(value, typeof(TValue))));
			// For values 1, 2, 3 the body becomes ((sel == 1) Or (sel == 2)) Or (sel == 3).
			var body = equals.Aggregate<Expression>((accumulate, equal) => Expression.Or(accumulate, equal));
			return Expression.Lambda<Func<TElement, bool>>(body, p);
		}

		public static DateTime GetServerDateTime(this ObjectContext context)
        {
            // Runs an Entity SQL CurrentDateTime() query; if no row comes back, the local clock is
            // used instead.
            List<DateTime> list = context.CreateQuery<DateTime>("CurrentDateTime()").AsEnumerable().ToList();
            if (list.Count > 0)
            {
                return list.First();
            }
            return DateTime.Now;
        }

		public static T CopyEntity<T>(T entity, bool copyKeys = false) where T : EntityObject
		{
			T copy = Activator.CreateInstance<T>();

			PropertyInfo[] properties = entity.GetType().GetProperties();

			foreach (PropertyInfo pty in properties)
			{
				EdmScalarPropertyAttribute[] attributes = (EdmScalarPropertyAttribute[])pty.GetCustomAttributes(typeof(EdmScalarPropertyAttribute), false);

				foreach (EdmScalarPropertyAttribute attribute in attributes)
				{
					// Key properties are skipped unless copyKeys is true, leaving the copy's keys
					// at their new-instance values.
					if (copyKeys == true || attribute.EntityKeyProperty == false)
						pty.SetValue(copy, pty.GetValue(entity, null), null);
				}
			}

			return copy;
		}
	}
}
