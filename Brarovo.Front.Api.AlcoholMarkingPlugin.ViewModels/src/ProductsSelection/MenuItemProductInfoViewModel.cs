/*
 * Adds menu item data (Id, Volume, Comment, IsProduct), set only at creation, to the product view
 * model. Only the inherited IsAlcoholInUse raises change notifications.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.ProductsSelection;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.ProductsSelection
{
    public sealed class MenuItemProductInfoViewModel : ProductViewModel, IMenuItemProductInfoViewModel
    {
        public Guid Id { get; init; }
        public decimal Volume { get; init; }
        public string Comment { get; init; }
        public bool IsProduct { get; init; }
    }
}
