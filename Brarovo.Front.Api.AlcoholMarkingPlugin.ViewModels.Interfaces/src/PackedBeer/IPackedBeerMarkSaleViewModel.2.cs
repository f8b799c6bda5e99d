using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PackedBeer
{
    /// <summary>Контракт для Представления об продаже.</summary>
    public interface IPackedBeerMarkSaleViewModel
    {
        /// <summary>Id</summary>
        Guid Id { get; }
        /// <summary>Имя продукта</summary>
        string ProductName { get; }
        /// <summary>Дата и время из строки документа</summary>
        DateTime SaleDateTime { get; }
        /// <summary>Номер кафе-сессии</summary>
        string CafeSessionNumber { get; }
        /// <summary>Статус документа.</summary>
        string EgaisSendStateName { get; }
        /// <summary>
        /// Raw send state behind EgaisSendStateName. Code should test this value rather than the
        /// display string, and the two should stay in step.
        /// </summary>
        EgaisSendState EgaisSendState { get; }
    }
}
