namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.ProductsSelection
{
    /// <summary>
    /// Window for choosing which products are tracked as alcohol.
    /// </summary>
    public interface IProductsSelectionViewModel : IBaseProductsSelectionViewModel<IProductViewModel>, IWindowViewModelBase<IProductsSelectionViewModel>
    {
    }
}
