using System;
using System.ComponentModel;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Documents
{
    /// <summary>Интерфейс Представления для документа.</summary>
    public interface IDocumentViewModel : INotifyPropertyChanged
    {
        /// <summary>Идентификатор документа</summary>
        Guid Id { get; }
        
        /// <summary>Имя продукта</summary>
        string ProductName { get; }
        
        /// <summary>Код товара</summary>
        string CommodityMark { get; }
        
        /// <summary>Время создания документа</summary>
        DateTime CreationDateTime { get; }
        
        /// <summary>Время срока годности продукта (для разливного пива)</summary>
        DateTime? ExpirationDateTime { get; }
        
        /// <summary>Время последнего запроса об состоянии документа в ЧЗ.</summary>
        DateTime? RequestDateTime { get; }
        
        /// <summary>Состояние документа.</summary>
        ChestnyZnakDocumentInfoState DocumentStatus { get; }

        /// <summary>Состояние документа. Наименование.</summary>
        string DocumentStatusString { get; }

        /// <summary>Группа товаров. Наименование.</summary>
        /// <remarks>Нужно в случае оформления нескольких документов</remarks>
        string ProductGroupString { get; }

        /// <summary>Причина вывода из оборота. Наименование (для кег).</summary>
        /// <remarks>Нужно в случае оформления нескольких документов</remarks>
        string WithdrawalReasonString { get; }

        /// <summary>Id документа в ЧЗ.</summary>
        Guid? ChestnyZnakDocumentId { get; }
        
        /// <summary>Описание проблемы в случае ошибки получения данных по документу в ЧЗ.</summary>
        string ChestnyZnakErrorDescription { get; }

        /// <summary>Состояние отправки в ЕГАИС</summary>
        EgaisSendState EgaisSendState { get; }

        /// <summary>Состояние отправки в ЕГАИС. Наименование.</summary>
        string EgaisSendStateString { get; }

        /// <summary>Объем (<see cref="Data.Interfaces.Enums.ProductGroup.DraftBeer"/>).</summary>
        decimal? Volume { get; }

        /// <summary>Документ списания розлива (<see cref="Data.Interfaces.Enums.ProductGroup.DraftBeer"/>)</summary>
        IDocumentViewModel WithdrawalDraughtBeerDocument { get; }

        /// <summary>
        /// Можно ли отправить документ
        /// </summary>
        bool CanSend { get; set; }        
    }
}
