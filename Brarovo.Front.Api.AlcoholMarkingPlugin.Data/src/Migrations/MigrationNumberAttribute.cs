/*
 * Attribute holding a migration's database version number; the parameterless constructor leaves
 * MigrationNumber at 0.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations
{
    /// <summary>
    /// Атрибут для указания номера версии БД
    /// </summary>
    public class MigrationNumberAttribute : Attribute
    {
        public int MigrationNumber { get; }

        public MigrationNumberAttribute()
        {
        }

        public MigrationNumberAttribute(int migrationNumber)
        {
            MigrationNumber = migrationNumber;
        }
    }
}
