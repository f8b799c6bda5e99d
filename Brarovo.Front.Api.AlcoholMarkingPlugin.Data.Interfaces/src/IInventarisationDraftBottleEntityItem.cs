/*
 * Stored inventarisation draft bottle row, linked to a product by ProductId, whose volume may be
 * absent.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces
{
    public interface IInventarisationDraftBottleEntityItem : IDbEntity
    {
        Guid Id { get; set; }

        Guid ProductId { get; set; }

        int BottleNumber { get; set; }

        int? Volume { get; set; }
    }
}
