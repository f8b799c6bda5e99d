using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.CommonMark
{
    /// <summary>Контракт для ViewModel для отображения информации об одной продаже.</summary>
    public interface ISingleCommonMarkSaleViewModel : IWindowViewModelBase<ISingleCommonMarkSaleViewModel>, INotifyPropertyChanged
    {
        /// <summary>Гтин</summary>
        string Gtin { get; }
        /// <summary>Имя продукта</summary>
        string ProductName { get; }
        /// <summary>Количество продукта</summary>
        decimal Amount { get; }
        /// <summary>Дата и время из строки документа</summary>
        DateTime SaleDateTime { get; }
        /// <summary>Номер кафе-сессии</summary>
        string CafeSessionNumber { get; }
        /// <summary>Номер чека</summary>
        string ChequeNumber { get; }
        /// <summary>Статус документа</summary>
        string DocumentState { get; }
        /// <summary>Время запроса состояния документа</summary>
        DateTime? DocumentRequestDateTime { get; }
        /// <summary>Описание ошибки документа</summary>
        string DocumentDescription { get; }
        /// <summary>Команда выхода из окна</summary>
        ICommand CloseCommand { get; }
    }
}
