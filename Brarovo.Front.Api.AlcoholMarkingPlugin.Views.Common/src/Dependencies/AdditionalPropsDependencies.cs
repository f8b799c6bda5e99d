/*
 * Supplies the default logger, which is resolved from the shared container only when Log.Value is
 * first read, so creating this object resolves nothing and later reads return that same instance.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Dependencies
{
    /// <summary>
    ///     Реализация дефолтных зависимостей (используется при создании AdditionalPropsTemplateSelector)
    /// </summary>
    public class AdditionalPropsDependencies : IAdditionalPropsDependencies
    {
        public AdditionalPropsDependencies()
        {
            Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
        }

        #region IAdditionalPropsDependencies

        public Lazy<ILogAlcoholMarkingPlugin> Log { get; }

        #endregion IAdditionalPropsDependencies
    }
}
