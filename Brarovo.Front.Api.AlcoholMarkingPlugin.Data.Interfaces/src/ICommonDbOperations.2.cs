using System.Collections.Generic;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces
{
    /// <summary>
    /// Returns product-group bindings with no filter by product type.
    /// </summary>
    public interface ICommonDbOperations
    {
        /// <summary>
        /// Получить все привязки к товарным группам
        /// </summary>
        IList<IMenuItemProductInfoEntityItem> GetAllMenuItemProductInfos();
    }
}
