/*
 * Expression and reflection helpers for four tasks: resolving a property from a lambda, walking a
 * member-access chain, reading the values along such a chain from a root object, and comparing
 * types for assignability. GetPropertyValues takes its properties in the same outermost-first
 * order that GetMembers yields them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace BrivoTra.Episerver.AdaptiveImages.Validation
{
    internal static class Reflection
    {
        /// <summary>
        /// Accepts only a lambda whose body is a property access on TSource or one of its base
        /// types. A method call, a field, or another type's property throws ArgumentException.
        /// </summary>
        internal static PropertyInfo GetPropertyInfo<TSource, TProperty>(this TSource source, Expression<Func<TSource, TProperty>> propertyLambda)
        {
            Type type = typeof(TSource);
            if (!(propertyLambda.Body is MemberExpression member))
                throw new ArgumentException(
                    $"Expression '{propertyLambda.ToString()}' refers to a method, not a property.");

            if (!(member.Member is PropertyInfo propInfo))
                throw new ArgumentException(
                    $"Expression '{propertyLambda.ToString()}' refers to a field, not a property.");

            // ReflectedType is the type the property was obtained through, so a property declared
            // on a base class still passes for a derived TSource.
            if (type != propInfo.ReflectedType && !type.IsSubclassOf(propInfo.ReflectedType))
                throw new ArgumentException(
                    $"Expression '{propertyLambda.ToString()}' refers to a property that is not from type {type}.");
            return propInfo;
        }

        /// <summary>
        /// Walks from the last member back toward the parameter. For x =&gt; x.A.B.C it yields C,
        /// then B, then A, and it stops at the first expression that is not a member access.
        /// </summary>
        internal static IEnumerable<MemberInfo> GetMembers<T, U>(this Expression<Func<T, U>> func)
        {
            var memberExp = func.Body as MemberExpression;

            while (memberExp != null)
            {
                yield return memberExp.Member;
                memberExp = memberExp.Expression as MemberExpression;
            }
        }

        /// <summary>
        /// Reads the array from its end, so the chain is evaluated from the root outward, then
        /// reverses the results to line up with the input. For [C, B, A] it reads A from root, B
        /// from A's value and C from B's value, then returns [C value, B value, A value].
        /// </summary>
        internal static object[] GetPropertyValues(this object root, IEnumerable<PropertyInfo> properties)
        {
            var values = new List<object>();

            var propertyArray = properties.ToArray();

            for (int i = 0; i < propertyArray.Length; i++)
            {
                var propertyInfo = propertyArray[propertyArray.Length - 1 - i];
                if (!values.Any())
                {
                    values.Add(propertyInfo.GetValue(root));
                }
                else
                {
                    values.Add(propertyInfo.GetValue(values.Last()));
                }
            }

            values.Reverse();
            return values.ToArray();
        }

        internal static bool EqualOrAssignableFrom(this Type target, Type source)
            => target == source || target.IsAssignableFrom(source);

        /// <summary>
        /// True when a value of type target can be stored in a variable of type source; this is the
        /// reverse direction of EqualOrAssignableFrom.
        /// </summary>
        internal static bool EqualOrAssignableTo(this Type target, Type source)
            => target == source || source.IsAssignableFrom(target);
    }
}
