using System;
using System.Collections.Generic;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces
{
    /// <summary>
    ///   Методы, сгруппированные по типовым задачам
    /// </summary>
    public interface IOpenForBottlingDbOperation
    {
        /// <summary>
        ///   Возвращает результат выборки всех позиций
        /// </summary>
        IList<IOpenForBottlingEntityItem> GetAllOpenForBottlingProducts();

        /// <summary>
        ///   Удаляет связи из таблицы по ID-шникам бутылок
        /// </summary>
        void RemoveOpenForBottling(IReadOnlyCollection<Guid> bottleIds);

        /// <summary>
        /// Блокирует переменные объемов крепкого алкоголя в закрытом заказе и бутылках
        /// </summary>
        void BlockStrongAlcoholClosedOrderVolumes(IReadOnlyList<(string exciseStamp, decimal volume)> volumesIntoClosedOrder);

        /// <summary>
        /// Блокирует переменные объемов крепкого алкоголя в сочетаниях/ручных позициях и бутылках
        /// </summary>
        void BlockStrongAlcoholCocktailVolumes(IReadOnlyList<(string exciseStamp, decimal volume)> volumesIntoCocktails);

        /// <summary>
        ///   Возвращает дату открытия акцизной марки из таблицы. Если выборка вернула null, то значит,
        ///   в базе данных нет открытой бутылки с таким штрих-кодом.
        /// </summary>
        DateTime? GetExciseStampOpenedDate(Guid? productId, string exciseStamp);

        /// <summary>
        ///   Вызывает метод, сохраняющий информацию по открытой бутылке в таблицу
        /// </summary>
        void AddOpenForBottling(
            Guid productId,
            string productName,
            List<string> exciseStamps,
            string ean,
            DateTime openingDate,
            decimal volume);

        /// <summary>
        ///   Возвращает результат выборки подтоваров из TMenuItemProducts, относящихся к группе AlcoholGroup
        ///   с установленным признаком IsStrongAlcohol и не являющихся сочетаниями
        /// </summary>
        IList<IMenuItemProductInfoEntityItem> GetStrongAlcoholMenuItemProductInfos();

        /// <summary>
        ///   Проверяет, хватает ли объема в таблице для уменьшения на указанный
        /// </summary>
        bool IsEnoughVolume(
            Guid productId,
            string exciseStamp,
            decimal volume);

        /// <summary>
        ///   Вычитает объем из таблицы, сохраняя также информацию по изменяемому блюду
        /// </summary>
        void ChangeExciseStampVolume(
            string exciseStamp,
            decimal volume);

        /// <summary>
        ///   Обновляет имя бутылки и вычитает объем из таблицы, сохраняя также информацию по изменяемым блюдам
        /// </summary>
        void ChangeExciseStampVolumeAndProduct(
            Guid productId,
            string name,
            string exciseStamp,
            decimal volume);

        /// <summary>
        ///   Возвращает результат выборки подтоваров из TMenuItemProducts, относящихся к группе AlcoholGroup
        ///   с установленным признаком CocktailLiquor
        /// </summary>
        IList<IMenuItemProductInfoEntityItem> GetCocktailLiquorMenuItemProductInfos();
    }
}
