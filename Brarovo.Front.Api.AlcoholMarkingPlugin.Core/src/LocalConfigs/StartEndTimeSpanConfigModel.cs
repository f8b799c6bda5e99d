using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs
{
    /// <summary>
    /// Модель конфигурации начала и конца периода
    /// </summary>
    /// <param name="Start">Начало</param>
    /// <param name="End">Конец</param>
    [Serializable]
    public record struct StartEndTimeSpanConfigModel(TimeSpan Start, TimeSpan End);
}
