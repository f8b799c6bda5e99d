/*
 * Database entity for a Chestny Znak OSU document, tracking its request time, returned DocumentId,
 * state and error text.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces
{
    public interface IChestnyZnakOsuDocumentEntityItem : IDbEntity
    {
        Guid Id { get; set; }
        DateTime CreationDateTime { get; set; }
        DateTime? RequestDateTime { get; set; }
        string ProductGroup { get; set; }
        Guid? DocumentId { get; set; }
        ChestnyZnakDocumentInfoState State { get; set; }
        string ErrorDescription { get; set; }
    }
}
