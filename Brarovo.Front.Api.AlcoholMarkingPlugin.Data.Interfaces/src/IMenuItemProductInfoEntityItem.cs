using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces
{
    public interface IMenuItemProductInfoEntityItem : IDbEntity
    {
        Guid Id { get; set; }
        Guid RawProductId { get; set; }
        string RawProductArt { get; set; }
        string RawProductName { get; set; }
        Guid MenuItemId { get; set; }
        Guid? SizeId { get; set; }
        decimal Volume { get; set; }
        string Comment { get; set; }
        bool IsUse { get; set; }
        AlcoholProductType AlcoholProductType { get; set; }
        /// <summary>
        /// Nullable; ChangeMenuItemProductInfoExpiration sets it as an int.
        /// </summary>
        int? Expiration { get; set; }
    }
}
