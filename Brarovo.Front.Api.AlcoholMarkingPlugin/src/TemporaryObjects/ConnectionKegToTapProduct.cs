/*
 * Immutable pairing of a product id and name with an optional expiration value, all set once in
 * the constructor.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.TemporaryObjects
{
    internal sealed class ConnectionKegToTapProduct
    {
        public ConnectionKegToTapProduct(Guid rawProductId, string rawProductName, int? expiration)
        {
            ProductId = rawProductId;
            Name = rawProductName;
            Expiration = expiration;

        }

        public Guid ProductId { get; }

        public string Name { get; }

        /// <summary>
        /// This value is null when no expiration was supplied.
        /// </summary>
        public int? Expiration { get; }
    }
}
