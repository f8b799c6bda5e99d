/*
 * Builds the list of strong-alcohol products that can be opened for bottling, using config and
 * database services resolved lazily from the container. Configuration errors, or an empty result,
 * are logged and make the method return null, with the reasons left in the out collection.
 * Otherwise each product's volume is multiplied by 1000 and truncated to an int.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Extensions;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Common.Operations;

public class ViewModelOperations
{
    /// <summary>
    /// Lazy defers the container lookup until the first .Value access, so resolution happens on
    /// first call rather than when the type initializes.
    /// </summary>
    private static readonly Lazy<IConfigService> ConfigService = new(() => ContainerService.Instance.Resolve<IConfigService>());
    private static readonly Lazy<ILogAlcoholMarkingPlugin> Log = new(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
    private static readonly Lazy<IOpenForBottlingDbOperations> OpenForBottlingDbOperations = new(() => ContainerService.Instance.Resolve<IOpenForBottlingDbOperations>());
    
    public const int MinEnterableVolume = 1;
    public const int MaxEnterableVolume = 100000;
    public const int MaxEnterableBottles = 100;

    public static List<StrongAlcoholProductForBottling>? GetOpenForBottlingData(out ICollection<string> errorMessages)
    {
        var config = ConfigService.Value.GetConfig();

        var products = OpenForBottlingDbOperations.Value.GetStrongAlcoholMenuItemProductInfos();
        // The config's error collection becomes the out parameter and is appended to below.
        errorMessages = config.GetStrongAlcoholConfigErrors();

        // Candidates are rows whose raw product id equals their menu item id and that are marked
        // in use, sorted by raw product name.
        var autoFill = products
            .Where(i => i.RawProductId == i.MenuItemId && i.IsUse)
            .OrderBy(i => i.RawProductName).ToList();

        // Cocktail liquor rows are added only to this combined list, so they affect the dish check
        // below but never become candidates themselves.
        var strongAlcoholProducts = products.ToList();
        strongAlcoholProducts.AddRange(OpenForBottlingDbOperations.Value.GetCocktailLiquorMenuItemProductInfos());

        if (!config.IsShowProductsWithoutDishes)
        {
            var allMenuItemsDict = strongAlcoholProducts.GroupBy(i => i.RawProductId).ToDictionary(i => i.Key, i => i.ToList());
            // A candidate survives only if some row with the same raw product id has a different
            // menu item id. The lookup cannot miss, because every candidate comes from this same
            // list.
            autoFill = autoFill.Where(p => allMenuItemsDict[p.RawProductId].Any(i => i.MenuItemId != i.RawProductId)).ToList();
        }

        if (!autoFill.Any())
        {
            errorMessages.Add(UIResources.StrongAlcoholProductsNotConfiguredError);
        }

        // This covers both config errors and the no-products error added just above.
        if (errorMessages.Any())
        {
            Log.Value.Info("Errors in strong alcohol products configuration: " + string.Join(Environment.NewLine, errorMessages));
            return null;
        }

        // For example, a Volume of 0.75 becomes 750, and 0.3333 becomes 333.
        return autoFill.Select(i => new StrongAlcoholProductForBottling(
                i.RawProductId,
                i.RawProductName,
                (int)(i.Volume * 1000)))
            .ToList();
    }
}
