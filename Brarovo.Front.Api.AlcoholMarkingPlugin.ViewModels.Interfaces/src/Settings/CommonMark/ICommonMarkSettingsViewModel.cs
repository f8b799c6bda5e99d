using System.ComponentModel;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Settings.CommonMark
{
    /// <summary>
    /// Интерфейс ViewModel для раздела кеширования общей маркировки.
    /// </summary>
    public interface ICommonMarkSettingsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Флаг использования плагина для регистрации кодов маркировки кейтеринг
        /// </summary>
        bool IsUseCateringMark { get; }

        /// <summary>
        /// Использовать настройки продукции пива в общей маркировке
        /// </summary>
        bool IsUseBeerSettingsInCommonMark { get; }

        /// <summary>
        /// ИНН организации для сессии в ЧЗ
        /// </summary>
        string Inn { get; }

        /// <summary>
        /// Путь к файлу сертификата для авторизации в ЧЗ
        /// </summary>
        string Certificate { get; }

        /// <summary>
        /// Использовать прямой документооборот ОСУ
        /// </summary>
        bool IsUseDirectOsuDocumentSubmission { get; }
    }
}
