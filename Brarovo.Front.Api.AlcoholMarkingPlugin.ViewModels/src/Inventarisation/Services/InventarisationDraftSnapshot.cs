#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Inventarisation.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation.Data;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation.Services
{
    /// <summary>
    /// Converts the current screen state into draft snapshot rows and back (in memory, without saving to the database).
    /// </summary>
    internal static class InventarisationDraftSnapshot
    {
        /// <summary>
        /// Assembles the snapshot from the current screen in-memory state: product rows and bottle rows only for
        /// bottles with an entered volume.
        /// </summary>
        public static (List<IInventarisationDraftProductEntityItem> Products, List<IInventarisationDraftBottleEntityItem> Bottles) CreateRows(IEnumerable<IInventariseProduct> screenProducts)
        {
            // Product and bottle rows are built separately but linked by product Id; bottle rows
            // carry no product name.
            var draftProducts = new List<IInventarisationDraftProductEntityItem>();
            var draftBottles = new List<IInventarisationDraftBottleEntityItem>();

            foreach (IInventariseProduct product in screenProducts)
            {
                // A null BottleVolumes counts as no bottles. Bottles without a volume are dropped
                // before numbering, so numbers close up: volumes [0.5, null, 0.7] become bottles 1
                // and 2.
                List<IInventariseBottleVolume> productBottleVolumes = (product.BottleVolumes ?? new List<IInventariseBottleVolume>())
                    .Where(o => o.Volume != null)
                    .ToList();

                // The product row is kept even with no entered volumes (count 0), so an empty
                // product still comes back on restore.
                draftProducts.Add(new InventarisationDraftProductEntityItem(product.Id, product.Name, productBottleVolumes.Count));

                for (int bottleIndex = 0; bottleIndex < productBottleVolumes.Count; bottleIndex++)
                {
                    if (productBottleVolumes[bottleIndex].Volume.HasValue)
                    {
                        // BottleNumber is the 1-based position in the filtered list, not the
                        // position on screen.
                        draftBottles.Add(new InventarisationDraftBottleEntityItem(
                            Guid.NewGuid(),
                            product.Id,
                            bottleIndex + 1,
                            productBottleVolumes[bottleIndex].Volume));
                    }
                }
            }

            return (draftProducts, draftBottles);
        }

        /// <summary>
        /// Restores the bottle list of one product from a snapshot: one bottle per snapshot NUMBER (bottles with no entered volume
        /// keep an empty Volume = "not entered"). Indices follow <c>BottleNumber</c>: if any number is missing, an element
        /// "Bottle N" without a volume remains in its place, which keeps the "Bottle N" names the same as in the database.
        /// For an empty product snapshot one empty bottle line is created: after a restart it is the same fresh start as after creating an empty product.
        /// </summary>
        public static List<IInventariseBottleVolume> CreateBottles(IInventarisationDraftProductEntityItem draftProduct, IEnumerable<IInventarisationDraftBottleEntityItem> draftBottles)
        {
            List<IInventarisationDraftBottleEntityItem> productDraftBottles = draftBottles
                .Where(o => o.ProductId == draftProduct.ProductId)
                .ToList();

            // DefaultIfEmpty(0) keeps Max from throwing when the product has no bottle rows.
            int highestBottleNumber = productDraftBottles.Select(o => o.BottleNumber).DefaultIfEmpty(0).Max();
            int bottleCount = Math.Max(draftProduct.BottleCount, highestBottleNumber);

            var bottleVolumes = new List<IInventariseBottleVolume>();
            for (int i = 0; i < bottleCount; i++)
            {
                // If two rows share a number, only the first one's volume is used.
                IInventarisationDraftBottleEntityItem draftBottle = productDraftBottles.FirstOrDefault(o => o.BottleNumber == i + 1);
                bottleVolumes.Add(new InventariseBottleVolume
                    {
                        ProductId = draftProduct.ProductId,
                        BottleName = $"{UIResources.Bottle} {i + 1}",
                        Volume = draftBottle?.Volume
                    }
                );
            }

            // This is reached only when BottleCount is 0 and no bottle rows match the product.
            if (bottleCount == 0)
            {
                bottleVolumes.Add(new InventariseBottleVolume
                    {
                        ProductId = Guid.Empty,
                        BottleName = $"{UIResources.Bottle} 1"
                    }
                );
            }

            return bottleVolumes;
        }
    }
}
