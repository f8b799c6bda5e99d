using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Inventarisation.Data;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation
{
    internal static class InventariseBottleVolumeExtensions
    {
        /// <summary>
        /// A bottle whose scanned stamp gave its product; the placeholder row (no bottles yet) has
        /// Guid.Empty.
        /// </summary>
        public static bool IsBottleStampValid(this IInventariseBottleVolume bottle) => bottle.ProductId != Guid.Empty;
    }
}
