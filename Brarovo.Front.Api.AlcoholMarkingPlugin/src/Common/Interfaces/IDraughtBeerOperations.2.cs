using System.Collections.Generic;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Interfaces {
    /// <summary>
    /// Предоставляет операции по работе с данными оборудования разливного пива
    /// </summary>
    public interface IDraughtBeerOperations {
        /// <summary>
        /// Привязка кеги со спиртной продукцией (пивом) к крану тапа оборудования
        /// </summary>
        /// <param name="viewManager">Используемый для работы всех view-компонентов плагина IViewManager, по умолчанию: PluginCotext.Operations</param>
        void ConnectingKegToTap(IViewManager viewManager);
        /// <summary>
        /// Выбор крана
        /// </summary>
        /// <param name="viewManager">Используемый для работы всех view-компонентов плагина IViewManager, по умолчанию: PluginContext.Operations</param>
        /// <param name="taps">Список кранов</param>
        /// <param name="title">Поясняющее сообщение</param>
        /// <returns>Выбранный кран</returns>
        ITapKegEntityItem ChooseTap(IViewManager viewManager, IList<ITapKegEntityItem> taps, string title = null);
    }
}
