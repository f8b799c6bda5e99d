/*
 * Converts inventory screen state into draft rows and back again. CreateRows flattens the screen
 * products into one product row each, plus numbered rows for the bottles that have a volume; the
 * draft storage then writes these rows. CreateBottles rebuilds one product's screen bottles from
 * its draft row and from the bottle rows that match its ProductId. Bottle numbers start at 1 and
 * link the two directions, so a saved bottle numbered n reappears at screen position n.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Inventarisation.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation.Data;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation.Services
{
    /// <summary>
    /// Преобразования между состоянием экрана инвентаризации (<see cref="IInventariseProduct"/>) и строками
    /// черновика (<see cref="IInventarisationDraftProductEntityItem"/> / <see cref="IInventarisationDraftBottleEntityItem"/>).
    /// </summary>
    internal static class InventarisationDraftSnapshot
    {
        /// <summary>
        /// Строит строки снимка черновика из состояния экрана. В снимок попадают только бутылки с заполненным объемом:
        /// пустые значения не сохраняются.
        /// Каждый вызов генерирует новые идентификаторы строк бутылок.
        /// </summary>
        public static (
            List<IInventarisationDraftProductEntityItem> DraftProducts,
            List<IInventarisationDraftBottleEntityItem> DraftBottles)
            CreateRows(IEnumerable<IInventariseProduct> screenProducts)
        {
            var draftProducts = new List<IInventarisationDraftProductEntityItem>();
            var draftBottles = new List<IInventarisationDraftBottleEntityItem>();

            foreach (var product in screenProducts)
            {
                // A null BottleVolumes counts as no bottles. Filtering happens before numbering,
                // which closes gaps: volumes [5, empty, 3] give a product row with BottleCount 2
                // and bottle rows numbered 1 and 2, so the empty middle bottle is not kept as a
                // hole.
                var bottles = (product.BottleVolumes?.ToList()
                               ?? new List<IInventariseBottleVolume>()).Where(x => x.Volume.HasValue).ToList();
                draftProducts.Add(new InventarisationDraftProductEntityItem(
                    product.Id,
                    product.Name,
                    bottles.Count));

                for (int index = 0; index < bottles.Count; index++)
                {
                    if (!bottles[index].Volume.HasValue)
                    {
                        continue;
                    }

                    // Every bottle row gets a fresh Guid, so saving the same screen twice gives
                    // different row ids. A bottle is tied to its product only by product.Id and
                    // its 1-based number.
                    draftBottles.Add(new InventarisationDraftBottleEntityItem(
                        Guid.NewGuid(),
                        product.Id,
                        index + 1,
                        bottles[index].Volume));
                }
            }

            return (draftProducts, draftBottles);
        }

        /// <summary>
        /// Строит бутылки товара на экране по строке черновика и связанным с ней бутылкам. Всегда возвращает
        /// хотя бы одну бутылку (пустую, если для товара ни одной бутылки в черновике не нашлось).
        /// </summary>
        public static List<IInventariseBottleVolume> CreateBottles(
            IInventarisationDraftProductEntityItem draftProduct,
            IEnumerable<IInventarisationDraftBottleEntityItem> draftBottles)
        {
            var linkedBottles = draftBottles.Where(x => x.ProductId == draftProduct.ProductId).ToList();
            // DefaultIfEmpty(0) keeps Max from throwing when the product has no saved bottles.
            int maxBottleNumberInDraft = linkedBottles.Select(x => x.BottleNumber).DefaultIfEmpty(0).Max();
            // The larger of the stored count and the highest bottle number wins, so no bottle is
            // dropped when the two disagree. For example, BottleCount 2 with saved numbers 1 and 3
            // gives three screen bottles, and bottle 2 has no volume.
            int bottleUiCount = Math.Max(draftProduct.BottleCount, maxBottleNumberInDraft);

            var bottles = new List<IInventariseBottleVolume>();
            for (int index = 0; index < bottleUiCount; index++)
            {
                var savedBottle = linkedBottles.FirstOrDefault(x => x.BottleNumber == index + 1);
                bottles.Add(new InventariseBottleVolume
                {
                    ProductId = draftProduct.ProductId,
                    BottleName = $"{UIResources.Bottle} {index + 1}",
                    Volume = savedBottle?.Volume
                });
            }

            // This runs when the larger of the two counts is exactly zero, for example a product
            // row with BottleCount 0 and no bottle rows. The screen then still gets one empty
            // bottle labelled 1.
            if (bottleUiCount == 0)
            {
                bottles.Add(new InventariseBottleVolume
                {
                    ProductId = Guid.Empty,
                    BottleName = $"{UIResources.Bottle} 1",
                    Volume = null
                });
            }

            return bottles;
        }
    }
}
