using System.Collections.Generic;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Helpers.Csv
{
    /// <summary>
    /// Помощник для чтения csv файлов
    /// </summary>
    internal interface ICsvReaderHelper
    {
        /// <summary>
        /// Считывает из файла информацию позиции меню
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        IReadOnlyCollection<MenuItemProductInfoCsv> ReadMenuItemProductInfos(string path);
    }
}
