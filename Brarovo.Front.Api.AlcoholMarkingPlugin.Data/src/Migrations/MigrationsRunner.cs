/*
 * Applies the plugin's schema migrations in a fixed list order, then writes the migration count
 * into the database version. The list is built once in the constructor, and
 * CurrentDbMigrationNumber is set to its length. RunMigrations executes every listed migration on
 * each attempt without consulting the stored version, so each Execute must cope with a schema it
 * already changed. A failed attempt waits half a second and restarts from the first migration.
 * After five failed attempts it notifies the user and throws OperationCanceledException.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using LinqToDB.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations.Migrations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations
{
	public class MigrationsRunner
	{
		private readonly IMigrationsRunnerDependencies deps;
		/// <summary>
		/// This is the number of attempts in total, not extra retries: five consecutive failures
		/// end the run.
		/// </summary>
		private const short RetryMigrationCount = 5;

		private readonly TimeSpan waitTimeBeforeRetry;
		private readonly List<BaseMigration> migrations;

		/// <summary>
		/// Получение актуального номера миграции.
		/// </summary>
		public virtual int CurrentDbMigrationNumber { get; private set; }

		public MigrationsRunner(IMigrationsRunnerDependencies deps)
		{
			// deps must be set before GetSortedMigrations, which reads deps.Log to build each
			// migration, and the version number is read from the finished list, so these lines
			// must stay in this order.
			this.deps = deps;
			waitTimeBeforeRetry = TimeSpan.FromMilliseconds(500); // half second
			migrations = GetSortedMigrations();
			// The version equals the list length, which is 25 with the current entries. Appending
			// a migration raises it by one.
			CurrentDbMigrationNumber = migrations.Count;
		}

		/// <summary>
		/// The parameterless form builds its own MigrationsRunnerDependencies and then delegates to
		/// the main constructor.
		/// </summary>
		public MigrationsRunner() : this(new MigrationsRunnerDependencies())
		{
		}

		/// <summary>
		/// Получение и сортировка миграций.
		/// </summary>
		/// <returns>Список упорядоченных миграций.</returns>
		private List<BaseMigration> GetSortedMigrations()
		{
			var log = deps.Log.Value;
			// Each table created in this list comes before the column changes on that table. For
			// example, CreateOpenForBottling comes third, SetEanColumnCanBeNull fourth, and the
			// IsActive additions later.
			return new List<BaseMigration>
			{
				new CreateMenuItemProductInfoTableMigration(log),
				new AddExpirationColumnInMenuItemProductInfoTableMigration(log),
				new CreateOpenForBottlingTableMigration(log),
				new SetEanColumnCanBeNullInOpenForBottlingTableMigration(log),
				new CreateCommonMarkSaleTableMigration(log),
				new CreateChestnyZnakOsuDocumentTableMigration(log),
				new CreateChestnyZnakWithdrawalDocumentTableMigration(log),
				new AddBaseDocumentIdColumnInChestnyZnakDocumentInfoTableMigration(log),
				new SetExpirationColumnCanBeNullChestnyZnakDocumentInfoTableMigration(log),
				new CreateOrderSaleDataTableMigration(log),
				new AddConnectToTapDocumentIdColumnInChestnyZnakWithdrawalDocumentTableMigration(log),
				new AddIsActiveInUtmColumnInOpenForBottlingTableMigration(log),
				new ChangeErrorDescriptionColumnTypeToNtextInChestnyZnakWithdrawalDocumentTableMigration(log),
				new ChangeCommodityMarksColumnTypeToNtextInChestnyZnakWithdrawalDocumentTableMigration(log),
				new AddIsSentToServerColumnInOrderSaleDataTableMigration(log),
				new AddIsActiveInFrontActiveColumnInOpenForBottlingTableMigration(log),
				new DublicateMigration12(log),
				new CreateLastOperationDateColumnInOpenForBottlingTableMigration(log),
				new AddCashRegisterIdColumnInOrderSaleDataTableMigration(log),
				new CreateLocalReturnVolumeDataTableMigration(log),
				new AddEgaisSendStateInChestnyZnakDocumentInfoTableMigration(log),
				new AddVolumeInChestnyZnakDocumentInfoTableMigration(log),
				new CreatePackedBeerMarkSaleTableMigration(log),
				new AddIsSentToServerColumnInOpenForBottlingTableMigration(log),
				new CreateInventarisationDraftTablesMigration(log)
			};
		}

		/// <summary>
		/// Запуск миграций.
		/// </summary>
		/// <exception cref="System.OperationCanceledException">В случае ошибки времени выполнения.</exception>
		public virtual void RunMigrations(StorageDataContext context)
		{
			deps.Log.Value.Info("Started data migration...");

			// retryCount is advanced only in the catch block, and a fully successful pass leaves
			// the loop through break.
			for (int retryCount = 1; retryCount <= RetryMigrationCount;)
			{
				try
				{
					foreach (var migration in migrations)
					{
						deps.Log.Value.Info($"Running migration: {migration.GetType().Name}");
						// An exception here stops the pass. Migrations already run in this pass
						// are not undone here and run again on the next attempt.
						migration.Execute(context);
					}

					// The version is written only after every migration in the pass has succeeded.
					context.UpdateVersionDb(CurrentDbMigrationNumber);

					break;
				}
				catch (Exception ex)
				{
					deps.Log.Value.Error("Error while running data migration.");
					retryCount++;

					// Worked through: attempts one to five run with retryCount 1 to 5. The fifth
					// failure raises it to 6, which exceeds 5, so the run ends after four
					// half-second waits.
					if (retryCount > RetryMigrationCount)
					{
						string updateVersionMessage = string.Empty;
						try
						{
							// Even after the final failure, the full count is written to
							// VersionDb. If that write also fails, its message is kept for the
							// combined error entry below.
							context.UpdateVersionDb(CurrentDbMigrationNumber);
						}
						catch (Exception versionsEx)
						{
							deps.Log.Value.Error(
								$@"Error while updating migration number: {CurrentDbMigrationNumber} in VersionDb.");
							updateVersionMessage = versionsEx.Message;
						}

						deps.Log.Value.Error("Data migration with retry failed!");
						deps.Log.Value.Error(string.Join(Environment.NewLine, ex.Message, updateVersionMessage), ex);
						// The user-facing error is queued before the throw, so a failed launch
						// produces both a notification and the OperationCanceledException.
						deps.PluginOperations.Value.AddErrorMessage(UIResources.PluginLaunchAndMigrationError,
							UIResources.NotificationPluginName);
						throw new OperationCanceledException(UIResources.PluginLaunchAndMigrationError);
					}

					deps.Log.Value.Info($"Retrying to migrate data: {retryCount} time");
					// This sleep blocks the calling thread for 500 ms before the next full pass.
					Thread.Sleep(waitTimeBeforeRetry);
				}
			}
		}
	}
}
