/*
 * Keeps one shared lock row that decides which terminal may edit the inventarisation draft, and
 * stores the draft itself as product and bottle rows. Acquire, force takeover, renew, release and
 * the draft writes all take a process-wide monitor and run through ExecuteDatabaseOperation, so
 * their failures surface as DatabaseException. Ownership is the TerminalId column of the lock row.
 * Draft writes that name a terminal first run an UPDATE of that row filtered by the terminal's id,
 * and change the draft only when a row matched, in the same transaction. A refused acquire reports
 * whether the current owner looks idle, and the caller may then call
 * ForceTakeOverInventarisationDraftLock naming that owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LinqToDB;
using LinqToDB.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data
{
	/// <summary>
	/// Cross-terminal lock of the inventarisation draft and the inventarisation draft itself.
	/// </summary>
	public sealed partial class StorageDataContext
	{
		/// <summary>
		/// If the owner terminal did no user work with procedures and the draft for this long, the owner is
		/// considered abandoned: another terminal may take the lock over (with explicit user confirmation).
		/// </summary>
		internal static readonly TimeSpan InventarisationDraftLockIdleTimeout = TimeSpan.FromMinutes(10);

		/// <summary>
		/// Lock renewals of the owner terminal are expected at least this often; the log records how long the
		/// current owner has been silent, which makes it clear whether its terminal is online.
		/// </summary>
		internal static readonly TimeSpan InventarisationDraftLockRenewalLogThreshold = TimeSpan.FromSeconds(30);

		/// <summary>
		/// Guards the compound lock operations (acquire/force takeover/renew/release) and draft writes against
		/// concurrent access of the same plugin instance from several threads.
		/// </summary>
		private static readonly object inventarisationDraftLockSync = new object();

		private ITable<InventarisationDraftProductEntityItem> InventarisationDraftProducts => this.GetTable<InventarisationDraftProductEntityItem>();

		private ITable<InventarisationDraftBottleEntityItem> InventarisationDraftBottles => this.GetTable<InventarisationDraftBottleEntityItem>();

		/// <summary>
		/// Read everywhere through SingleOrDefault, so a second row makes every read throw, which
		/// is reported as DatabaseException.
		/// </summary>
		private ITable<InventarisationDraftLockEntityItem> InventarisationDraftLock => this.GetTable<InventarisationDraftLockEntityItem>();

		#region Inventarisation draft lock

		/// <summary>
		/// Returns null when the lock row has never been created; a released lock still returns its
		/// row, with TerminalId null.
		/// </summary>
		public IInventarisationDraftLockEntityItem GetInventarisationDraftLock()
		{
			return ExecuteDatabaseOperation(delegate
			{
				var lockEntity = InventarisationDraftLock.SingleOrDefault();
				return (IInventarisationDraftLockEntityItem)lockEntity;
			});
		}

		/// <summary>
		/// When another terminal holds the lock, nothing is written, and the returned status tells
		/// the caller whether the owner looks gone or is still working.
		/// </summary>
		public InventarisationDraftLockAcquireStatus TryAcquireInventarisationDraftLock(Guid terminalId, string userName)
		{
			return ExecuteUnderInventarisationDraftLock(delegate
			{
				return TryAcquireInventarisationDraftLockCore(terminalId, userName);
			});
		}

		/// <summary>
		/// expectedOwnerTerminalId is the owner the user saw when confirming; the takeover is
		/// refused if ownership moved to another terminal or that owner became active again in the
		/// meantime.
		/// </summary>
		public InventarisationDraftLockAcquireStatus ForceTakeOverInventarisationDraftLock(Guid terminalId, string userName, Guid expectedOwnerTerminalId)
		{
			return ExecuteUnderInventarisationDraftLock(delegate
			{
				return ForceTakeOverInventarisationDraftLockCore(terminalId, userName, expectedOwnerTerminalId);
			});
		}

		/// <summary>
		/// The monitor is static, so it serializes these operations across every instance in the
		/// process and keeps one thread's read of the lock row and its write together. Other
		/// terminals are kept out only by the contents of the lock row.
		/// </summary>
		private T ExecuteUnderInventarisationDraftLock<T>(Func<T> operation)
		{
			lock (inventarisationDraftLockSync)
			{
				return ExecuteDatabaseOperation(operation);
			}
		}

		private void ExecuteUnderInventarisationDraftLock(Action operation)
		{
			lock (inventarisationDraftLockSync)
			{
				ExecuteDatabaseOperation(operation);
			}
		}

		/// <summary>
		/// Reads and writes the lock row inside one transaction; the refusal path returns without
		/// Commit, so disposing the transaction rolls back and nothing changes. A terminal that
		/// re-acquires its own lock takes the write path and only refreshes the user name and
		/// timestamps.
		/// </summary>
		private InventarisationDraftLockAcquireStatus TryAcquireInventarisationDraftLockCore(Guid terminalId, string userName)
		{
			var now = DateTime.UtcNow;

			using (var transaction = BeginTransaction())
			{
				var lockEntity = InventarisationDraftLock.SingleOrDefault();
				var ownerTerminalId = lockEntity?.TerminalId;

				// Example: the owner's user last acted 11 min ago, 660 s > 600 s, giving
				// OwnerAppearsToBeGone; 3 min ago gives OwnerIsWriting. The caller is refused in
				// both cases, and only a takeover can pass an idle owner.
				if (IsHeldByOtherTerminal(ownerTerminalId, terminalId))
				{
					var ownerStatus = GetInventarisationDraftLockOwnerStatus(lockEntity, now);
					deps.Log.Value.Info(ownerStatus == InventarisationDraftLockAcquireStatus.OwnerAppearsToBeGone
						? $"The inventarisation draft lock is held by terminal '{ownerTerminalId}', user '{lockEntity.UserName}', but there were no user actions there for more than "
							+ $"{InventarisationDraftLockIdleTimeout.TotalSeconds:F0} s ({DescribeInventarisationDraftLockOwnerState(lockEntity, now)}). "
							+ $"Terminal '{terminalId}' may take it over after confirmation."
						: $"The inventarisation draft lock is held by terminal '{ownerTerminalId}', user '{lockEntity.UserName}', and the user is working there "
							+ $"({DescribeInventarisationDraftLockOwnerState(lockEntity, now)}). Terminal '{terminalId}' is refused.");

					return ownerStatus;
				}

				// lockEntity is null when the row does not exist yet; the helper then inserts
				// instead of updating.
				WriteInventarisationDraftLockOwner(lockEntity, terminalId, userName, now);

				transaction.Commit();

				deps.Log.Value.Info($"Inventarisation draft lock acquired by terminal '{terminalId}', user '{userName}' at {now:O} (UTC).");

				return InventarisationDraftLockAcquireStatus.Acquired;
			}
		}

		private InventarisationDraftLockAcquireStatus ForceTakeOverInventarisationDraftLockCore(Guid terminalId, string userName, Guid expectedOwnerTerminalId)
		{
			var now = DateTime.UtcNow;

			using (var transaction = BeginTransaction())
			{
				var lockEntity = InventarisationDraftLock.SingleOrDefault();
				var ownerTerminalId = lockEntity?.TerminalId;

				// This is the same ownership test as a normal acquire, so the two refusals below
				// apply only while another terminal still holds the lock.
				if (IsHeldByOtherTerminal(ownerTerminalId, terminalId))
				{
					var ownerStatus = GetInventarisationDraftLockOwnerStatus(lockEntity, now);
					var ownerState = DescribeInventarisationDraftLockOwnerState(lockEntity, now);

					// .Value is safe because IsHeldByOtherTerminal has already rejected a null
					// owner. A mismatch means a third terminal got the lock after the user
					// confirmed, and that user never agreed to take it from this new owner.
					if (ownerTerminalId.Value != expectedOwnerTerminalId)
					{
						deps.Log.Value.Warn($"Takeover of the inventarisation draft lock by terminal '{terminalId}' is refused: the user confirmed taking it from terminal '{expectedOwnerTerminalId}', "
							+ $"but the lock is now held by terminal '{ownerTerminalId}', user '{lockEntity.UserName}' ({ownerStatus}; {ownerState}).");

						return ownerStatus;
					}

					// An owner whose user acted within the idle timeout cannot be taken over even
					// after confirmation; only OwnerAppearsToBeGone reaches the write.
					if (ownerStatus == InventarisationDraftLockAcquireStatus.OwnerIsWriting)
					{
						deps.Log.Value.Warn($"Takeover of the inventarisation draft lock by terminal '{terminalId}' is refused: the user of terminal '{ownerTerminalId}' ('{lockEntity.UserName}') "
							+ $"resumed working while the takeover was being confirmed ({ownerState}).");

						return ownerStatus;
					}

					deps.Log.Value.Warn($"Terminal '{terminalId}', user '{userName}' TAKES OVER the inventarisation draft lock from terminal '{ownerTerminalId}', user '{lockEntity.UserName}': {ownerState}. "
						+ $"Unsaved changes on terminal '{ownerTerminalId}' are lost; its further draft writes will be rejected.");
				}
				else
				{
					deps.Log.Value.Info($"Takeover by terminal '{terminalId}': the inventarisation draft lock is "
						+ $"{(ownerTerminalId == null || ownerTerminalId.Value == Guid.Empty ? "free" : "already owned by this terminal")}, acquiring it normally.");
				}

				// Overwrites the previous owner, so its next renewal or draft write matches no row
				// by TerminalId and is rejected.
				WriteInventarisationDraftLockOwner(lockEntity, terminalId, userName, now);

				transaction.Commit();

				deps.Log.Value.Info($"Inventarisation draft lock acquired (takeover) by terminal '{terminalId}', user '{userName}' at {now:O} (UTC).");

				return InventarisationDraftLockAcquireStatus.Acquired;
			}
		}

		/// <summary>
		/// A null owner (no row, or a released row) and Guid.Empty both mean free. The caller's own
		/// id also returns false, so a terminal never refuses itself.
		/// </summary>
		private static bool IsHeldByOtherTerminal(Guid? ownerTerminalId, Guid terminalId)
		{
			return ownerTerminalId != null && ownerTerminalId.Value != Guid.Empty && ownerTerminalId.Value != terminalId;
		}

		/// <summary>
		/// The UPDATE has no filter and rewrites every row. A row is inserted only when the
		/// preceding read found none. DraftLastChangedByTerminalId is set to the new owner as well.
		/// </summary>
		private void WriteInventarisationDraftLockOwner(InventarisationDraftLockEntityItem lockEntity, Guid terminalId, string userName, DateTime now)
		{
			if (lockEntity == null)
			{
				this.Insert(new InventarisationDraftLockEntityItem(terminalId, userName, now));
				return;
			}

			InventarisationDraftLock
				.Set(x => x.TerminalId, terminalId)
				.Set(x => x.DraftLastChangedByTerminalId, terminalId)
				.Set(x => x.UserName, userName)
				.Set(x => x.LastRenewalTime, now)
				.Set(x => x.LastActivityTime, now)
				.Update();
		}

		/// <summary>
		/// The lock carries no deadline: the owner keeps it until another terminal takes it over.
		/// The owner is considered gone only after <see cref="InventarisationDraftLockIdleTimeout"/> of its user
		/// idleness.
		/// </summary>
		internal static bool IsInventarisationDraftLockIdle(IInventarisationDraftLockEntityItem lockEntity, DateTime nowUtc)
		{
			// A missing row or a null activity time counts as idle, so such a lock is reported as
			// OwnerAppearsToBeGone.
			var lastActivityTime = lockEntity?.LastActivityTime;
			if (lastActivityTime == null)
			{
				return true;
			}

			// The comparison is strict: exactly 10 minutes of silence is not yet idle, but 10 min
			// 1 s is.
			return nowUtc - lastActivityTime.Value > InventarisationDraftLockIdleTimeout;
		}

		internal static InventarisationDraftLockAcquireStatus GetInventarisationDraftLockOwnerStatus(IInventarisationDraftLockEntityItem lockEntity, DateTime nowUtc)
		{
			return IsInventarisationDraftLockIdle(lockEntity, nowUtc)
				? InventarisationDraftLockAcquireStatus.OwnerAppearsToBeGone
				: InventarisationDraftLockAcquireStatus.OwnerIsWriting;
		}

		/// <summary>
		/// Builds the diagnostic part of the log messages. Example: last renewal 12 s ago, 12 ≤ 30,
		/// so the owner is described as online; 45 s ago, or no renewal time at all, and it is
		/// described as not renewing.
		/// </summary>
		internal static string DescribeInventarisationDraftLockOwnerState(IInventarisationDraftLockEntityItem lockEntity, DateTime nowUtc)
		{
			var lastUserActionDescription = DescribeElapsed(lockEntity?.LastActivityTime, nowUtc);
			var lastRenewalDescription = DescribeElapsed(lockEntity?.LastRenewalTime, nowUtc);

			var lastRenewalTime = lockEntity?.LastRenewalTime;
			var renewalsContinue = lastRenewalTime != null && nowUtc - lastRenewalTime.Value <= InventarisationDraftLockRenewalLogThreshold;
			var ownerTerminalState = renewalsContinue
				? "the owner terminal is online (renewals continue)"
				: "the owner terminal does not renew the lock (switched off, hung or no connection to the main terminal)";

			return $"last user action {lastUserActionDescription}, last renewal {lastRenewalDescription}: {ownerTerminalState}";
		}

		/// <summary>
		/// Seconds are rounded to a whole number (125.6 s gives "126 s ago"), followed by the
		/// timestamp in round-trip format.
		/// </summary>
		private static string DescribeElapsed(DateTime? time, DateTime nowUtc)
		{
			return time == null
				? "never"
				: $"{(nowUtc - time.Value).TotalSeconds:F0} s ago ({time:O})";
		}

		/// <summary>
		/// Refreshes the lock if the terminal is still the owner.
		/// </summary>
		/// <param name="terminalId">Terminal that must own the lock.</param>
		/// <param name="hasUserActivity">Renewals triggered by user work also refresh the user activity timestamp.</param>
		public bool RenewInventarisationDraftLock(Guid terminalId, bool hasUserActivity)
		{
			// This is one filtered UPDATE with no explicit transaction. False means the row's
			// TerminalId is no longer this terminal, because the lock was released or taken over.
			// Unlike a draft change, a renewal never sets DraftLastChangedByTerminalId.
			return ExecuteUnderInventarisationDraftLock(delegate
			{
				if (TouchInventarisationDraftLockOwnedBy(terminalId, hasUserActivity))
				{
					return true;
				}

				deps.Log.Value.Warn($"Inventarisation draft lock renewal is rejected: terminal '{terminalId}' no longer owns the lock. {DescribeInventarisationDraftLockOwner()}");
				return false;
			});
		}

		/// <summary>
		/// Releases the lock only if the terminal is currently its owner; a lock held by another terminal stays
		/// untouched.
		/// </summary>
		public void ReleaseInventarisationDraftLockIfOwnedBy(Guid terminalId)
		{
			ExecuteUnderInventarisationDraftLock(delegate
			{
				// The row is kept and only the owner columns are cleared, so the timestamps and
				// DraftLastChangedByTerminalId remain for diagnostics. The count is of updated
				// rows: 0 when another terminal or nobody owns the lock.
				var deleted = InventarisationDraftLock.Where(item => item.TerminalId == terminalId)
					.Set(x => x.TerminalId, (Guid?)null)
					.Set(x => x.UserName, (string)null)
					.Update();

				if (deleted > 0)
				{
					deps.Log.Value.Info($"Inventarisation draft lock released by terminal '{terminalId}'.");
				}
				else
				{
					deps.Log.Value.Info($"Inventarisation draft lock is not released: terminal '{terminalId}' does not own it. {DescribeInventarisationDraftLockOwner()}");
				}
			});
		}

		#endregion Inventarisation draft lock

		#region Inventarisation draft data

		public List<IInventarisationDraftProductEntityItem> GetInventarisationDraftProducts()
		{
			return ExecuteDatabaseOperation(() => InventarisationDraftProducts.ToList<IInventarisationDraftProductEntityItem>());
		}

		public List<IInventarisationDraftBottleEntityItem> GetInventarisationDraftBottles()
		{
			// Bottles come back ordered by BottleNumber; products are returned in whatever order
			// the database yields.
			return ExecuteDatabaseOperation(() => InventarisationDraftBottles.OrderBy(item => item.BottleNumber).ToList<IInventarisationDraftBottleEntityItem>());
		}

		public bool ReplaceInventarisationDraft(
			Guid terminalId,
			IReadOnlyCollection<IInventarisationDraftProductEntityItem> products,
			IReadOnlyCollection<IInventarisationDraftBottleEntityItem> bottles)
		{
			// Clearing and inserting share the ownership-check transaction, so a failed insert
			// rolls back to the previous draft instead of leaving it empty. Null collections count
			// as 0 in the description and are inserted as empty.
			return ExecuteDraftChangeIfOwnedBy(
				terminalId,
				$"replace ({products?.Count ?? 0} product(s), {bottles?.Count ?? 0} bottle(s))",
				delegate
				{
					ClearDraftRows();
					InsertDraftRows(products, bottles);
				});
		}

		public bool ClearInventarisationDraft(Guid terminalId)
		{
			return ExecuteDraftChangeIfOwnedBy(terminalId, "clear", ClearDraftRows);
		}

		public bool RemoveInventarisationDraftProduct(Guid terminalId, Guid productId)
		{
			return ExecuteDraftChangeIfOwnedBy(terminalId, $"remove product '{productId}'", delegate
			{
				// The product's bottle rows are deleted first, then the product row.
				InventarisationDraftBottles.Where(item => item.ProductId == productId).Delete();
				InventarisationDraftProducts.Where(item => item.ProductId == productId).Delete();
			});
		}

		public void BlockInventarisedVolumesAndRemoveDraftProduct(
			Guid productId,
			IReadOnlyList<(string ExciseStamp, decimal Volume)> volumesIntoCocktails,
			DateTime? lastOperationDate)
		{
			// Takes no terminal id and checks no ownership, but still takes the process monitor.
			// The cocktail volume increments and the removal of the product from the draft commit
			// together, so a failure leaves both untouched. A null list is treated as empty.
			ExecuteUnderInventarisationDraftLock(delegate
			{
				using (var transaction = BeginTransaction())
				{
					AddCocktailVolumes(volumesIntoCocktails ?? Array.Empty<(string ExciseStamp, decimal Volume)>(), lastOperationDate);

					var bottlesDeleted = InventarisationDraftBottles.Where(item => item.ProductId == productId).Delete();
					var productsDeleted = InventarisationDraftProducts.Where(item => item.ProductId == productId).Delete();

					transaction.Commit();

					deps.Log.Value.Info($"Inventarised product '{productId}': {(volumesIntoCocktails?.Count ?? 0)} excise stamp volume(s) written off into cocktails; "
						+ $"the product is removed from the inventarisation draft in the same transaction ({productsDeleted} product row(s), {bottlesDeleted} bottle row(s)).");
				}
			});
		}

		private bool ExecuteDraftChangeIfOwnedBy(Guid terminalId, string changeDescription, Action change)
		{
			return ExecuteUnderInventarisationDraftLock(delegate
			{
				using (var transaction = BeginTransaction())
				{
					// The touch runs inside the same transaction as the change. A refused change
					// commits nothing, and if the change throws, the renewal and the
					// DraftLastChangedByTerminalId update roll back with it. Every accepted change
					// also counts as user activity.
					if (!TouchInventarisationDraftLockOwnedBy(terminalId, hasUserActivity: true, isDraftChange: true))
					{
						deps.Log.Value.Warn($"Inventarisation draft change '{changeDescription}' is rejected: terminal '{terminalId}' does not own the lock, the draft is not changed. {DescribeInventarisationDraftLockOwner()}");
						return false;
					}

					change();

					transaction.Commit();

					deps.Log.Value.Info($"Inventarisation draft change '{changeDescription}' is written by terminal '{terminalId}'.");
					return true;
				}
			});
		}

		/// <summary>
		/// Diagnostic context for refused lock operations and draft writes; names the lock owner terminal.
		/// </summary>
		private string DescribeInventarisationDraftLockOwner()
		{
			// Runs after a refusal, inside the refusing operation; any exception becomes text, so
			// the diagnostics can never fail the operation itself.
			try
			{
				var lockEntity = InventarisationDraftLock.SingleOrDefault();
				if (lockEntity == null)
				{
					return "Current lock owner: none (the lock row does not exist).";
				}

				// A row with null TerminalId is a released lock that still records which terminal
				// last wrote the draft.
				return lockEntity.TerminalId != null
					? $"Current lock owner: terminal '{lockEntity.TerminalId}', user '{lockEntity.UserName}', last renewal {lockEntity.LastRenewalTime:O}, last user action {lockEntity.LastActivityTime:O}."
					: $"Current lock owner: none (the lock is released; the draft was last changed by terminal '{lockEntity.DraftLastChangedByTerminalId?.ToString() ?? "unknown"}').";
			}
			catch (Exception ex)
			{
				return $"Current lock owner is unknown: {ex.Message}";
			}
		}

		/// <summary>
		/// Renews the lock in a single statement if the terminal is still its owner.
		/// </summary>
		/// <param name="terminalId">Terminal that must own the lock.</param>
		/// <param name="hasUserActivity">The renewal is triggered by the user work in this terminal.</param>
		/// <param name="isDraftChange">The renewal accompanies a change of the draft itself.</param>
		private bool TouchInventarisationDraftLockOwnedBy(Guid terminalId, bool hasUserActivity, bool isDraftChange = false)
		{
			var now = DateTime.UtcNow;

			// The ownership check and the refresh are one UPDATE filtered by TerminalId, so no
			// separate read can go stale; 0 rows means this terminal does not own the lock.
			// LastRenewalTime is always set, LastActivityTime only for user-driven calls.
			var update = InventarisationDraftLock.Where(item => item.TerminalId == terminalId)
				.Set(x => x.LastRenewalTime, now);

			if (hasUserActivity)
			{
				update = update.Set(x => x.LastActivityTime, now);
			}

			if (isDraftChange)
			{
				update = update.Set(x => x.DraftLastChangedByTerminalId, terminalId);
			}

			return update.Update() > 0;
		}

		private void ClearDraftRows()
		{
			InventarisationDraftBottles.Delete();
			InventarisationDraftProducts.Delete();
		}

		private void InsertDraftRows(
			IReadOnlyCollection<IInventarisationDraftProductEntityItem> products,
			IReadOnlyCollection<IInventarisationDraftBottleEntityItem> bottles)
		{
			// Interface items are copied into new entities for BulkCopy, and an empty list skips
			// BulkCopy entirely.
			var productEntities = (products ?? Array.Empty<IInventarisationDraftProductEntityItem>())
				.Select(x => new InventarisationDraftProductEntityItem(x.ProductId, x.ProductName, x.BottleCount))
				.ToList();
			if (productEntities.Any())
			{
				InventarisationDraftProducts.BulkCopy(productEntities);
			}

			var bottleEntities = (bottles ?? Array.Empty<IInventarisationDraftBottleEntityItem>())
				.Select(x => new InventarisationDraftBottleEntityItem(
					x.Id == Guid.Empty ? Guid.NewGuid() : x.Id,
					x.ProductId,
					x.BottleNumber,
					x.Volume))
				.ToList();
			if (bottleEntities.Any())
			{
				InventarisationDraftBottles.BulkCopy(bottleEntities);
			}
		}

		#endregion Inventarisation draft data
	}
}
