/*
 * Hands the product editing view model its log and its strong alcohol data operations. Both are
 * resolved from the shared container on the first read of Value and cached for each instance of
 * this class, so two instances each do their own lookup.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Operations;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Dependencies
{
    public class EditProductViewModelDependencies : IEditProductViewModelDependencies
    {
        public EditProductViewModelDependencies()
        {
            Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
            StrongAlcoholDataOperations = new Lazy<IStrongAlcoholDataOperations>(() => ContainerService.Instance.Resolve<IStrongAlcoholDataOperations>());
        }

        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }
        public Lazy<IStrongAlcoholDataOperations> StrongAlcoholDataOperations { get; }
    }
}
