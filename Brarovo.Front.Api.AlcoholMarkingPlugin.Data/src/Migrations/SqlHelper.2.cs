/*
 * Translates CLR types to SqlDbType values through a fixed lookup table, built once in the static
 * constructor and only read afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations
{
	internal static class SqlHelper
	{
		private static readonly Dictionary<Type, SqlDbType> TypeMap;

		static SqlHelper()
		{
			TypeMap = new Dictionary<Type, SqlDbType>
			{
				[typeof(string)] = SqlDbType.NText,
				[typeof(char[])] = SqlDbType.NText,
				[typeof(byte)] = SqlDbType.TinyInt,
				[typeof(short)] = SqlDbType.SmallInt,
				[typeof(int)] = SqlDbType.Int,
				[typeof(long)] = SqlDbType.BigInt,
				[typeof(byte[])] = SqlDbType.Image,
				[typeof(bool)] = SqlDbType.Bit,
				[typeof(DateTime)] = SqlDbType.DateTime2,
				[typeof(DateTimeOffset)] = SqlDbType.DateTimeOffset,
				[typeof(decimal)] = SqlDbType.Money,
				[typeof(float)] = SqlDbType.Real,
				[typeof(double)] = SqlDbType.Float,
				[typeof(TimeSpan)] = SqlDbType.Time
			};
		}

		/// <summary>
		/// Nullable wrappers are stripped first, so int? gives Int, while types missing from the
		/// map, such as Guid, throw ArgumentException; decimal maps to Money and string to NText.
		/// </summary>
		public static SqlDbType GetDbType(Type clrType)
		{
			clrType = Nullable.GetUnderlyingType(clrType) ?? clrType;

			if (TypeMap.ContainsKey(clrType))
			{
				return TypeMap[clrType];
			}

			throw new ArgumentException(clrType.FullName + " is not a supported .NET class");
		}
	}
}
