/*
 * Flattens a property-path lambda into an ordered list of properties, for callers such as the
 * typed Include extension. CollectRelationalMembers recurses from the lambda body down to the
 * parameter and appends each property on the way back, so the list runs from the parameter
 * outward. ExtendedPropertyInfo carries each property and a NoUpdate flag that a WithoutUpdate
 * call sets.
 */
using System;
using System.Data.Entity.Core.Objects;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Talmevik.EFExtension
{
    internal static class EntityFrameworkHelper
    {
        internal static void CollectRelationalMembers(Expression exp, IList<ExtendedPropertyInfo> members)
        {
            if (exp.NodeType == ExpressionType.Lambda)
            {
                CollectRelationalMembers((exp as LambdaExpression).Body, members);
            }
            else if (exp.NodeType == ExpressionType.MemberAccess)
            {
                MemberExpression me = exp as MemberExpression;
                // Recursing before adding puts inner members first: x => x.Order.Customer yields
                // [Order, Customer].
                CollectRelationalMembers(me.Expression, members);
                members.Add(new ExtendedPropertyInfo(me.Member as PropertyInfo));
            }
            else if (exp.NodeType == ExpressionType.Call)
            {
                // Support for extend method
                MethodCallExpression ce = exp as MethodCallExpression;
                // Only static one-argument calls, such as an extension method applied to the path,
                // are accepted; that argument holds the rest of the path.
                if (!(ce.Method.IsStatic && ce.Arguments.Count == 1))
                {
                    throw new InvalidOperationException("Invalid type of expression.");
                }
                foreach (var arg in ce.Arguments)
                {
                    CollectRelationalMembers(arg, members);
                }
                if (ce.Method.Name == "WithoutUpdate")
                {
                    // WithoutUpdate marks the property collected just before it.
                    members.Last().NoUpdate = true;
                }
            }
            else if (exp.NodeType == ExpressionType.Parameter)
            {
                return;
            }
            else
            {
                // Any other node, such as a constant or a conversion, ends the walk with an
                // exception.
                throw new InvalidOperationException("Invalid type of expression.");
            }
        }
    }

    internal class ExtendedPropertyInfo
    {
        public ExtendedPropertyInfo(PropertyInfo propertyInfo)
        {
            this.PropertyInfo = propertyInfo;
        }

        public PropertyInfo PropertyInfo { get; private set; }
        public bool NoUpdate { get; set; }

        /// <summary>
        /// Equality and hashing go by the PropertyInfo alone, so entries that differ only in
        /// NoUpdate count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var right = obj as ExtendedPropertyInfo;
            if (right == null) return false;
            return object.Equals(this.PropertyInfo, right.PropertyInfo);
        }

        public override int GetHashCode()
        {
            return this.GetType().GetHashCode() ^ this.PropertyInfo.GetHashCode();
        }
    }
}
