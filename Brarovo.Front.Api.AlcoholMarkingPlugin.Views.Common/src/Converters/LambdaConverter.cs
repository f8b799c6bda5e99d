/*
 * Evaluates a lambda supplied as the converter parameter: a ready delegate, an expression tree, or
 * a string with a forward expression and an optional backward one split by a semicolon. String
 * expressions are parsed against the runtime type of each input, compiled once and kept in a
 * static cache keyed by text plus those types, so the same text bound to values of different types
 * compiles separately. The public array overload evaluates one expression over several values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Common;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Converters
{
    public sealed class LambdaConverter : IValueConverter
    {
        /// <summary>
        /// Cache key: equal only when the text matches and the parameter type lists match element
        /// by element in order.
        /// </summary>
        private struct Key : IEquatable<Key>
        {
            private readonly string expression;
            private readonly Type[] parameterTypes;

            public Key(string expression, Type[] parameterTypes)
            {
                this.expression = expression;
                this.parameterTypes = parameterTypes;
            }

            public override bool Equals(object obj)
            {
                return obj is Key && Equals((Key)obj);
            }

            public bool Equals(Key other)
            {
                return Equals(other.expression, expression) && EqualParameters(other.parameterTypes, parameterTypes);
            }

            private static bool EqualParameters(Type[] otherParameterTypes, Type[] types)
            {
                // The same array, or both null, counts as equal before the length check.
                if (otherParameterTypes == types)
                {
                    return true;
                }
                if (otherParameterTypes.Length != types.Length)
                {
                    return false;
                }
                return !otherParameterTypes.Where((t, i) => types[i] != t).Any();
            }

            public override int GetHashCode()
            {
                // Mixes the text hash, scaled by 397, with an order-sensitive hash of the types,
                // so keys that Equals treats as equal hash alike.
                return ((expression != null ? expression.GetHashCode() : 0) * 397) ^ (parameterTypes != null ? GetParameterTypesHashCode() : 0);
            }

            private int GetParameterTypesHashCode()
            {
                var hashCode = 0;
                // XOR then multiply per type makes order matter, so types A, B and B, A usually
                // hash differently.
                foreach (var type in parameterTypes)
                {
                    hashCode ^= type.GetHashCode();
                    hashCode *= 397;
                }
                return hashCode;
            }
        }

        /// <summary>
        /// Compiled delegates shared by every instance and by the static Invoke; entries are added
        /// and never removed.
        /// </summary>
        private static readonly Dictionary<Key, Delegate> Converters = new Dictionary<Key, Delegate>();

        private const char ExpressionsSeparator = ';';

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if(parameter is Delegate @delegate)
            {
                return @delegate.DynamicInvoke(value);
            }
            // An expression tree is compiled again on every call; only string expressions go
            // through the cache.
            if (parameter is LambdaExpression lambdaExpression)
            {
                return lambdaExpression.Compile().DynamicInvoke(value);
            }
            // For a parameter "A;B" only A is evaluated here; B is kept for ConvertBack.
            return Invoke(parameter.ToString().Split(ExpressionsSeparator)[0], value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var expressions = parameter.ToString().Split(ExpressionsSeparator);
            // Without a backward expression after the semicolon, converting back is unsupported.
            if (expressions.Length < 2)
            {
                throw new NotSupportedException();
            }
            return Invoke(expressions[1], value);
        }

        private static object Invoke(string exprString, object value)
        {
            // UnsetValue passes through without parsing or compiling anything.
            if (Equals(value, DependencyProperty.UnsetValue))
            {
                return DependencyProperty.UnsetValue;
            }

            // A null value keys and parses as object, so later non-null values of a concrete type
            // get a separate entry.
            var key = GetKey(exprString, value);

            if (Converters.TryGetValue(key, out var func))
            {
                return func.DynamicInvoke(value);
            }

            func =
                DynamicExpression.ParseLambda(GetType(value), typeof(object), exprString)
                    .Compile();
            
            Converters[key] = func;
            return func.DynamicInvoke(value);
        }

        public static object Invoke(string exprString, object[] values)
        {
            if (values.Contains(DependencyProperty.UnsetValue))
            {
                return DependencyProperty.UnsetValue;
            }

            var key = GetKey(exprString, values);

            if (Converters.TryGetValue(key, out var func))
            {
                return func.DynamicInvoke(values);
            }

            func =
                DynamicExpression.ParseLambda(values.Select((v, i) => System.Linq.Expressions.Expression.Parameter(GetType(v), GetName(i))).ToArray(), typeof(object), exprString)
                    .Compile();

            Converters[key] = func;
            return func.DynamicInvoke(values);
        }

        private static Type GetType(object o)
        {
            return (o != null) ? o.GetType() : typeof(object);
        }

        private static string GetName(int i)
        {
            return "x" + i;
        }

        private static Key GetKey(string exprString, params object[] values)
        {
            return new Key(exprString, values.Select(GetType).ToArray());
        }
    }
}
