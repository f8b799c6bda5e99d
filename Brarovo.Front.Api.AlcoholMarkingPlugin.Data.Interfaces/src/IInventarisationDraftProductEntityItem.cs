/*
 * Stored inventarisation draft row for a product, with its name and bottle count.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces
{
    public interface IInventarisationDraftProductEntityItem : IDbEntity
    {
        Guid ProductId { get; set; }

        string ProductName { get; set; }

        int BottleCount { get; set; }
    }
}
