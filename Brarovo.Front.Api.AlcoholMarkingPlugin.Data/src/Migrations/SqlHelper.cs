/*
 * Maps CLR types to SqlDbType values through a fixed dictionary, unwrapping Nullable<T> first so
 * that int? and int give the same result.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations
{
    /// <summary>
    /// Специальный клас-хэлпер для SQL-запросов.
    /// </summary>
    public static class SqlHelper
    {
        /// <summary>
        /// Lookup is by exact type, so enums, Guid and any type not listed here have no entry. Both
        /// string and char[] map to NText, and decimal maps to Money.
        /// </summary>
        static readonly Dictionary<Type, SqlDbType> TypeMap = new Dictionary<Type, SqlDbType>
        {
            {typeof (string), SqlDbType.NText},
            {typeof (char[]), SqlDbType.NText},
            {typeof (byte), SqlDbType.TinyInt},
            {typeof (short), SqlDbType.SmallInt},
            {typeof (int), SqlDbType.Int},
            {typeof (long), SqlDbType.BigInt},
            {typeof (byte[]), SqlDbType.Image},
            {typeof (bool), SqlDbType.Bit},
            {typeof (DateTime), SqlDbType.DateTime2},
            {typeof (DateTimeOffset), SqlDbType.DateTimeOffset},
            {typeof (decimal), SqlDbType.Money},
            {typeof (float), SqlDbType.Real},
            {typeof (double), SqlDbType.Float},
            {typeof (TimeSpan), SqlDbType.Time}
        };

        public static SqlDbType GetDbType (Type clrType)
        {
            // remove nullability
            clrType = Nullable.GetUnderlyingType(clrType) ?? clrType;
            // For example, typeof(DateTime?) unwraps to DateTime and returns DateTime2.
            // typeof(Guid) has no entry and throws an ArgumentException whose message begins with
            // System.Guid.
            if (TypeMap.ContainsKey(clrType))
            {
                return TypeMap[clrType];
            }

            throw new ArgumentException(clrType.FullName + " is not a supported .NET class");
        }
    }
}
