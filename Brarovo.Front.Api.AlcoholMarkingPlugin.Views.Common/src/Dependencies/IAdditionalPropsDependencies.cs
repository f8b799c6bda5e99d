using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Dependencies
{
    /// <summary>
    ///     Описание контракта зависимостей для AdditionalPropsTemplateSelector
    /// </summary>
    public interface IAdditionalPropsDependencies
    {
        Lazy<ILogAlcoholMarkingPlugin> Log { get; }
    }
}
