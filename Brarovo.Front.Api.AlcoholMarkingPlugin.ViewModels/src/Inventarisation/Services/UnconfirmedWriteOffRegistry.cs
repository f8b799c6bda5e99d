/*
 * A process-wide list of unconfirmed write-offs holding at most one entry per product. Every
 * member locks the same object. Entries are added, flagged as ownership-interrupted, and then
 * drained by TakeInterrupted or TakeAll, which return copies of what they remove.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation.Services
{
	internal sealed class UnconfirmedWriteOffRegistry
	{
		private readonly object sync = new object();

		private readonly List<UnconfirmedWriteOff> writeOffs = new List<UnconfirmedWriteOff>();

		public bool HasAny
		{
			get
			{
				lock (sync)
				{
					return writeOffs.Any();
				}
			}
		}

		public static UnconfirmedWriteOffRegistry Shared { get; } = new UnconfirmedWriteOffRegistry();


		public bool Contains(Guid productId)
		{
			lock (sync)
			{
				return writeOffs.Any((UnconfirmedWriteOff x) => x.ProductId == productId);
			}
		}

		public void Add(UnconfirmedWriteOff writeOff)
		{
			lock (sync)
			{
				// A newer write-off for the same product replaces the older one, so Contains and
				// GetProductNames see one entry per product.
				writeOffs.RemoveAll((UnconfirmedWriteOff x) => x.ProductId == writeOff.ProductId);
				writeOffs.Add(writeOff);
			}
		}

		public void MarkOwnershipInterrupted(Func<UnconfirmedWriteOff, bool> isInterrupted = null)
		{
			lock (sync)
			{
				for (int i = 0; i < writeOffs.Count; i++)
				{
					// A null predicate flags every entry.
					if (isInterrupted == null || isInterrupted(writeOffs[i]))
					{
						// Records are immutable, so the element is replaced by a flagged copy.
						writeOffs[i] = writeOffs[i] with
						{
							IsOwnershipInterrupted = true
						};
					}
				}
			}
		}

		public IReadOnlyList<UnconfirmedWriteOff> TakeInterrupted()
		{
			lock (sync)
			{
				// Selecting and removing happen under one lock, so a concurrent Add cannot be lost
				// between the two steps.
				List<UnconfirmedWriteOff> result = writeOffs.Where((UnconfirmedWriteOff x) => x.IsOwnershipInterrupted).ToList();
				writeOffs.RemoveAll((UnconfirmedWriteOff x) => x.IsOwnershipInterrupted);
				return result;
			}
		}

		public IReadOnlyList<UnconfirmedWriteOff> TakeAll()
		{
			lock (sync)
			{
				List<UnconfirmedWriteOff> result = writeOffs.ToList();
				writeOffs.Clear();
				return result;
			}
		}

		public IReadOnlyList<string> GetProductNames()
		{
			lock (sync)
			{
				return writeOffs.Select((UnconfirmedWriteOff x) => x.ProductName).ToList();
			}
		}

		internal void Clear()
		{
			lock (sync)
			{
				writeOffs.Clear();
			}
		}
	}
}
