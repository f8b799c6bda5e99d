using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.TemporaryObjects
{
    /// <summary>
    /// Класс для одного продукта.
    /// </summary>
    internal sealed class ConnectionKegToTapProduct
    {
        #region Properties

        /// <summary>
        /// Immutable snapshot of one product offered for connecting a keg to a tap; Expiration may
        /// be null when no shelf life is known.
        /// </summary>
        public ConnectionKegToTapProduct(Guid rawProductId, string rawProductName, int? expiration)
        {
            ProductId = rawProductId;
            Name = rawProductName;
            Expiration = expiration;
        }

        /// <summary>
        /// Id продукта
        /// </summary>
        public Guid ProductId { get; }

        /// <summary>
        /// Название продукта
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Срок годности.
        /// </summary>
        public int? Expiration { get; }

        #endregion
    }
}
