// Stand-in for the EGAIS transport module (UTM) used in tests and local runs: the excise stamps it knows and their state.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UtmServer
{
    internal enum StampState { Unknown, InStock, Sold }

    internal enum ChequeErrorKind
    {
        /// <summary>Sale of a stamp that is already sold (no volume left).</summary>
        AlreadySold,
        /// <summary>Sale of more millilitres than the stamp's bottle has left.</summary>
        VolumeBalance,
        /// <summary>Return of a stamp that is unknown or not sold.</summary>
        NotSold
    }

    internal sealed class ChequeLine
    {
        public string Stamp;
        /// <summary>Millilitres from the Volume element; null when the element is absent (a whole bottle).</summary>
        public decimal? VolumeMl;
    }

    internal sealed class ChequeError
    {
        public ChequeErrorKind Kind;
        public string Stamp;
        public decimal RemainingMl;
        public string Reason;
    }

    /// <summary>
    /// Two kinds of stamp. A stamp first seen in a sale, or pre-loaded without a volume, is a whole
    /// item: a sale marks it sold, a return puts it back in stock. A stamp pre-loaded with a volume
    /// (ml) is a bottle poured in portions: sales take their Volume from what is left, it counts as
    /// sold once nothing is left, and returns add their Volume back (up to the bottle's volume).
    /// </summary>
    internal sealed class StampStore
    {
        private sealed class Stamp
        {
            public decimal? CapacityMl;
            public decimal RemainingMl;
            public bool Sold;

            public bool IsSold => CapacityMl == null ? Sold : RemainingMl <= 0;
            public Stamp Clone() => (Stamp)MemberwiseClone();
        }

        private readonly object gate = new object();
        private readonly Dictionary<string, Stamp> stamps = new Dictionary<string, Stamp>(StringComparer.Ordinal);

        /// <summary>Puts the stamps in stock, replacing whatever was known about them.</summary>
        public void Preload(IEnumerable<KeyValuePair<string, decimal?>> items)
        {
            lock (gate)
            {
                foreach (var item in items)
                    stamps[item.Key] = new Stamp { CapacityMl = item.Value, RemainingMl = item.Value ?? 0 };
            }
        }

        public StampState GetState(string code, out decimal? remainingMl)
        {
            lock (gate)
            {
                remainingMl = null;
                if (!stamps.TryGetValue(code, out var stamp))
                    return StampState.Unknown;
                if (stamp.CapacityMl != null)
                    remainingMl = stamp.RemainingMl;
                return stamp.IsSold ? StampState.Sold : StampState.InStock;
            }
        }

        /// <summary>
        /// Applies every line of one cheque, or none of them: the returned list is empty when the
        /// cheque was accepted, and names the failing stamps otherwise.
        /// </summary>
        public List<ChequeError> ApplyCheque(bool refund, IEnumerable<ChequeLine> lines)
        {
            lock (gate)
            {
                var work = new Dictionary<string, Stamp>(StringComparer.Ordinal);
                var errors = new List<ChequeError>();
                foreach (var line in lines)
                {
                    if (!work.TryGetValue(line.Stamp, out var stamp))
                        work[line.Stamp] = stamp = stamps.TryGetValue(line.Stamp, out var known) ? known.Clone() : null;

                    var error = refund ? Return(line, stamp) : Sell(line, stamp, work);
                    if (error != null)
                        errors.Add(error);
                }

                if (errors.Count == 0)
                {
                    foreach (var pair in work.Where(p => p.Value != null))
                        stamps[pair.Key] = pair.Value;
                }
                return errors;
            }
        }

        private static ChequeError Sell(ChequeLine line, Stamp stamp, Dictionary<string, Stamp> work)
        {
            if (stamp == null)
            {
                // First sale of a stamp never seen: it becomes known, as a sold whole item.
                work[line.Stamp] = new Stamp { Sold = true };
                return null;
            }
            if (stamp.IsSold)
                return new ChequeError { Kind = ChequeErrorKind.AlreadySold, Stamp = line.Stamp, Reason = "already sold" };
            if (stamp.CapacityMl == null)
            {
                stamp.Sold = true;
                return null;
            }

            var take = line.VolumeMl ?? stamp.RemainingMl;
            if (take > stamp.RemainingMl)
                return new ChequeError { Kind = ChequeErrorKind.VolumeBalance, Stamp = line.Stamp, RemainingMl = stamp.RemainingMl };
            stamp.RemainingMl -= take;
            return null;
        }

        private static ChequeError Return(ChequeLine line, Stamp stamp)
        {
            if (stamp == null)
                return new ChequeError { Kind = ChequeErrorKind.NotSold, Stamp = line.Stamp, Reason = "is unknown to the module" };

            if (stamp.CapacityMl is decimal capacity)
            {
                if (stamp.RemainingMl >= capacity)
                    return new ChequeError { Kind = ChequeErrorKind.NotSold, Stamp = line.Stamp, Reason = "has nothing sold to return" };
                stamp.RemainingMl = Math.Min(capacity, stamp.RemainingMl + (line.VolumeMl ?? capacity));
                return null;
            }

            if (!stamp.Sold)
                return new ChequeError { Kind = ChequeErrorKind.NotSold, Stamp = line.Stamp, Reason = "is not sold" };
            stamp.Sold = false;
            return null;
        }
    }
}
