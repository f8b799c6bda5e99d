using System.ComponentModel;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Chooser
{
    /// <summary>Представление для элемента окна выбора.</summary>
    public interface IChooserItemViewModel : INotifyPropertyChanged
    {
        /// <summary>Отображаемый объект</summary>
        object Entity { get; }
        /// <summary>Имя на кнопке</summary>
        string Name { get; }
        
        /// <summary>Выбран ли элемент</summary>
        bool IsSelected { get; set; }
    }
}
