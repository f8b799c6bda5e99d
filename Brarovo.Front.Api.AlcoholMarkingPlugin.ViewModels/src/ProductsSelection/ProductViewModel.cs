/*
 * One product row: identifying data that is fixed at creation, plus IsAlcoholInUse, the only
 * property here that raises change notifications, which selection view models listen to.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.ProductsSelection;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.ProductsSelection
{
    public class ProductViewModel : BindableBase, IProductViewModel
    {
        public Guid ProductId { get; init; }
        public string ArtCode { get; init; }
        public string ProductName { get; init; }
        public long? Expiration { get; init; }
        
        private bool isAlcoholInUse;
        public bool IsAlcoholInUse
        {
            get => isAlcoholInUse;
            set
            {
                // An equal value returns without raising the event, so listeners run only on a
                // real change.
                if (value == isAlcoholInUse)
                {
                    return;
                }

                isAlcoholInUse = value;
                RaisePropertyChanged(nameof(IsAlcoholInUse));
            }
        }
    }
}
