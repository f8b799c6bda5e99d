using System;
using System.ComponentModel;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Documents
{
    /// <summary>Интерфейс ViewModel для отображения информации об документе.</summary>
    public interface ISingleDocumentViewModel : IWindowViewModelBase<ISingleDocumentViewModel>, INotifyPropertyChanged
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

        /// <summary>Время создания документа списания розлива (<see cref="Data.Interfaces.Enums.ProductGroup.DraftBeer"/>)</summary>
        DateTime? WithdrawalDraughtBeerDocumentCreationDateTime { get; }
        /// <summary>
        /// This and the following WithdrawalDraughtBeerDocument members flatten the linked
        /// draught-beer withdrawal document into plain bindable properties. They are nullable
        /// because a document may have no linked withdrawal document, or that document may not have
        /// been queried yet.
        /// </summary>
        DateTime? WithdrawalDraughtBeerDocumentRequestDateTime { get; }
        /// <summary>
        /// Display name of the linked withdrawal document's status, the counterpart of
        /// DocumentStatusString. The doubled "Document" comes from joining the prefix with the
        /// member name it mirrors.
        /// </summary>
        string WithdrawalDraughtBeerDocumentDocumentStatusString { get; }
        /// <summary>
        /// Id of the linked withdrawal document in Chestny Znak, mirroring ChestnyZnakDocumentId.
        /// It stays null until that id is known.
        /// </summary>
        Guid? WithdrawalDraughtBeerDocumentChestnyZnakDocumentId { get; }

        /// <summary>Описание проблемы в случае ошибки получения данных по документу в ЧЗ.</summary>
        string WithdrawalDraughtBeerDocumentChestnyZnakErrorDescription { get; }

        /// <summary>
        /// Возможна ли операция отправки в ЧЗ
        /// </summary>
        bool CanSendToChestnyZnak { get; }

        /// <summary>
        /// Возможна ли операция удаления документа
        /// </summary>
        bool CanDelete { get; }

        /// <summary>
        /// Возможна ли операция пересоздания документа
        /// </summary>
        bool CanRecreate { get; }

        /// <summary>Команда закрытия.</summary>
        ICommand CloseCommand { get; }
        
        /// <summary>Команда отправки в ЧЗ документа.</summary>
        ICommand SendToChestnyZnakCommand { get; }

        /// <summary>Команда для проверки выбранного документа в ЕГАИС.</summary>
        ICommand CheckSelectedInEgaisCommand { get; }

        /// <summary>Команда для удаления документа.</summary>
        ICommand DeleteCommand { get; }

        /// <summary>Команда для пересоздания документа.</summary>
        ICommand RecreateCommand { get; }

        /// <summary>Это окно для отображения информации по документам для учета разлива (true) или оформления возврата (false)?</summary>
        bool IsKegDocument { get; }

        /// <summary>Используется ли отправка ActWriteOff через УТМ.</summary>
        bool IsSendKegBeerEgaisWriteOffActs { get; }
    }
}
