using System.ComponentModel;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.PackedBeer
{
    /// <summary>Контракт для ViewModel для отображения информации об одной продаже.</summary>
    public interface ISinglePackedBeerMarkSaleViewModel : IWindowViewModelBase<ISinglePackedBeerMarkSaleViewModel>, INotifyPropertyChanged
    {
        /// <summary>Имя продукта</summary>
        string ProductName { get; }
        /// <summary>Дата и время из строки документа</summary>
        System.DateTime SaleDateTime { get; }
        /// <summary>Номер кафе-сессии</summary>
        string CafeSessionNumber { get; }
        
        /// <summary>Статус документа.</summary>
        string EgaisSendStateName { get; }
        /// <summary>
        /// Raw send state behind EgaisSendStateName. Test this value, not the display text, when
        /// deciding things such as CanSendToEgais, and keep the two in step when the state changes
        /// after SendToEgaisCommand.
        /// </summary>
        EgaisSendState EgaisSendState { get; }
        
        /// <summary>Команда отправки в ЕГАИС</summary>
        ICommand SendToEgaisCommand { get; }

        /// <summary>Можно ли отправить информацию о продаже в ЕГАИС?</summary>
        bool CanSendToEgais { get; }
            
        /// <summary>Используется ли отправка ActWriteOff через УТМ.</summary>
        bool IsSendPackedBeerEgaisWriteOffActs { get; }

        /// <summary>Команда закрытия.</summary>
        ICommand CloseCommand { get; }
    }
}
