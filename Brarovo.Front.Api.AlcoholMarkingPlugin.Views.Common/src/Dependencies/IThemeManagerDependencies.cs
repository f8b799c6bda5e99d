using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Dependencies
{
    /// <summary>
    ///     Описание контракта зависимостей для ThemeManager
    /// </summary>
    public interface IThemeManagerDependencies
    {
        Lazy<ILogAlcoholMarkingPlugin> Log { get; }
    }
}
