/*
 * Product selection whose saved result holds only the products whose flag is set.
 */
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.ProductsSelection;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.ProductsSelection
{
    public sealed class ProductsSelectionViewModel : BaseProductsSelectionViewModel<IProductsSelectionViewModel, IProductViewModel>, IProductsSelectionViewModel
    {
        public ProductsSelectionViewModel(IEnumerable<IProductViewModel> products) : base(products)
        {
        }
        
        /// <summary>
        /// Filters at save time. If no product is flagged, the result is an empty list, not null.
        /// </summary>
        protected override IReadOnlyList<IProductViewModel> GetResult() => Products.Where(p => p.IsAlcoholInUse).ToList();
    }
}
