namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.ProductsSelection
{
    /// <summary>
    /// Window for choosing menu items, with search. GroupFilter holds the view's filters.
    /// </summary>
    public interface IMenuItemProductInfoSelectionViewModel : IBaseProductsSelectionViewModel<IMenuItemProductInfoViewModel>, IWindowViewModelBase<IMenuItemProductInfoSelectionViewModel>, ISearchViewModel
    {
        GroupFilter GroupFilter { get; }
    }
}
