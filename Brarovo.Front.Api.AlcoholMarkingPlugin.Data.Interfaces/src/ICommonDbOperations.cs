/*
 * Shared database operation that returns every menu item product info row.
 */
using System.Collections.Generic;
using LinqToDB;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces
{
    public interface ICommonDbOperations
    {
        IList<IMenuItemProductInfoEntityItem> GetAllMenuItemProductInfos();
    }
}
