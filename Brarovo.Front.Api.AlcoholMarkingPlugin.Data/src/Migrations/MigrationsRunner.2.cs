/*
 * Finds migration classes by reflection and applies those newer than a given version, in ascending
 * order. The constructor records the highest declared number as CurrentDbMigrationNumber.
 * RunMigrations runs each newer step and stores its number through UpdateVersionDb right after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations.Migrations;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations
{
	public class MigrationsRunner
	{
		public int CurrentDbMigrationNumber { get; private set; }

		public MigrationsRunner()
		{
			CurrentDbMigrationNumber = SetMigrationMaxNumber();
		}

		/// <summary>
		/// Collects every BaseMigration type whose own MigrationNumberAttribute is above
		/// migrationNumber (15 gives steps 16 to 24), sorts them and runs them one by one. Types
		/// without the attribute are skipped, and because OrderBy is stable, equal numbers both run
		/// in scan order.
		/// </summary>
		public void RunMigrations(int migrationNumber, StorageDataContext context)
		{
			var migrationTypes = new List<(int migrationNumber, Type type)>();

			foreach (var type in typeof(MigrationTemplate).Assembly.GetTypes())
			{
				if (typeof(BaseMigration).IsAssignableFrom(type))
				{
					var migrationAttribute = type.GetCustomAttributes(typeof(MigrationNumberAttribute), false).FirstOrDefault() as MigrationNumberAttribute;

					if (migrationAttribute != null && migrationAttribute.MigrationNumber > migrationNumber)
					{
						migrationTypes.Add((migrationAttribute.MigrationNumber, type));
					}
				}
			}

			migrationTypes = migrationTypes.OrderBy(m => m.migrationNumber).ToList();

			foreach (var migrationType in migrationTypes)
			{
				// Activator needs a public parameterless constructor. If Execute throws, Invoke
				// wraps the error in TargetInvocationException, the loop stops, and the version
				// stays at the last recorded step.
				var migrationInstance = Activator.CreateInstance(migrationType.type);
                var executeMethod = migrationType.type.GetMethod("Execute");
				executeMethod?.Invoke(migrationInstance, new object[] { context });

				// Because the version is saved after each step rather than once at the end, a
				// rerun resumes after the last completed migration.
				context.UpdateVersionDb(migrationType.migrationNumber);
			}
		}

		/// <summary>
		/// Returns the largest MigrationNumber found, or 0 when no class carries the attribute.
		/// </summary>
		private int SetMigrationMaxNumber()
		{
			var result = 0;

			foreach (var type in typeof(MigrationTemplate).Assembly.GetTypes())
			{
				if (typeof(BaseMigration).IsAssignableFrom(type))
				{
					var migrationAttribute = type.GetCustomAttributes(typeof(MigrationNumberAttribute), false).FirstOrDefault() as MigrationNumberAttribute;
					if(migrationAttribute != null && result < migrationAttribute.MigrationNumber)
					{
						result = migrationAttribute.MigrationNumber;
					}
				}
			}

			return result;
		}
	}
}
