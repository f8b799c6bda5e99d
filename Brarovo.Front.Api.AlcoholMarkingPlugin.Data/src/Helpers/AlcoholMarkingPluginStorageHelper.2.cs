using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Helpers
{
    /// <summary>
    /// Помощник для создания записей хранилища плагина
    /// </summary>
    public static class AlcoholMarkingPluginStorageHelper
    {
        /// <summary>
        /// Создаёт запись суммы с пустым идентификатором и переданным значением
        /// </summary>
        public static IAmountEntityItem CreateDefaultAmountEntityItem(decimal amount)
        {
            // Id stays Guid.Empty here, unlike the value constructor, which draws a new Guid;
            // every record made this way shares the same primary key.
            return new AmountEntityItem
            {
                Id = System.Guid.Empty,
                Value = amount
            };
        }
    }
}
