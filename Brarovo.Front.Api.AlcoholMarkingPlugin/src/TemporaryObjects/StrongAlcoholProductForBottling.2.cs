using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.TemporaryObjects
{
    /// <summary>
    /// Сущность крепкого алкоголя для фасовки
    /// </summary>
    public sealed class StrongAlcoholProductForBottling
    {
        #region Properties

        /// <summary>
        /// Immutable description of a strong-alcohol product available for bottling; Volume is
        /// stored as given, with no range check.
        /// </summary>
        public StrongAlcoholProductForBottling(Guid rawProductId, string rawProductName, decimal volume)
        {
            ProductId = rawProductId;
            Name = rawProductName;
            Volume = volume;
        }

        /// <summary>
        /// Id продукта.
        /// </summary>
        public Guid ProductId { get; }

        /// <summary>
        /// Название продукта.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Объем продукта.
        /// </summary>
        public decimal Volume { get; }

        #endregion
    }
}
