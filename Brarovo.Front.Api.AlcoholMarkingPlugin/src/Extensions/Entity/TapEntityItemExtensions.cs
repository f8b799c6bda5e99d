using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Taps;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Taps;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Extensions.Entity
{
    /// <summary>
    /// Расширения для <see cref="ITapKegEntityItem"/>.
    /// </summary>
    internal static class TapEntityItemExtensions
    {
        /// <summary>
        /// Возвращает <see cref="ITapViewModel"/> на основе <see cref="ITapKegEntityItem"/>.
        /// </summary>
        /// <param name="entity">Объект <see cref="ITapKegEntityItem"/>, на основе которого будет возвращён <see cref="ITapViewModel"/>.</param>
        /// <param name="document">Сопоставленная информация о документе.</param>
        /// <param name="productName">Наименование бутылки.</param>
        public static ITapViewModel ToViewModel(this ITapKegEntityItem entity, IChestnyZnakDocumentInfoEntityItem document, string productName)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            // The document may be null when no document is matched, and then the request time,
            // status and description all stay null.
            return new TapViewModel
            {
                Id = entity.Id,
                Name = entity.Name,
                ProductName = productName,
                CommodityMark = entity.CommodityMark,
                DateTime = entity.DateTime,
                Expiration = entity.Expiration.HasValue ? entity.DateTime?.AddHours(entity.Expiration.Value) : null,
                RequestDateTime = document?.RequestDateTime,
                DocumentStatus = document?.ChestnyZnakState.GetUserString(),
                DocumentDescription = document?.ChestnyZnakErrorDescription
            };
        }
    }
}
