namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Модель конфигурации времени начала/окончания работы касс в определённые дни недели.
    /// </summary>
    [Serializable]
    public record struct DayOfWeekAndStartEndTimeConfigModel(
        /// <summary>
        /// День недели
        /// </summary>
        [property: XmlAttribute] DayOfWeek DayOfWeek,
        /// <summary>
        /// Время начала работы касс
        /// </summary>
        [property: XmlAttribute] string Start,
        /// <summary>
        /// Время окончания работы касс
        /// </summary>
        [property: XmlAttribute] string End
    );
}
