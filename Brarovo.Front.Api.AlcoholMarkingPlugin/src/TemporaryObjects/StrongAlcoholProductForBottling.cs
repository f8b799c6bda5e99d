/*
 * Immutable product id, name and decimal volume used for bottling strong alcohol, all set once in
 * the constructor.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.TemporaryObjects
{
    public sealed class StrongAlcoholProductForBottling
    {
        public StrongAlcoholProductForBottling(Guid rawProductId, string rawProductName, decimal volume)
        {
            ProductId = rawProductId;
            Name = rawProductName;
            Volume = volume;
        }

        public Guid ProductId { get; }

        public string Name { get; }

        public decimal Volume { get; }
    }
}
