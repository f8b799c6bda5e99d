using System;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs
{
    /// <summary>
    /// Конфигурация терминала
    /// </summary>
    [Serializable]
    public class TerminalConfigModel
    {
        /// <summary>
        /// <see cref="ConstructorInfo.Invoke(object[])"/>
        /// </summary>
        public TerminalConfigModel()
        {
        }

        /// <summary>
        /// .ctor.
        /// </summary>
        /// <param name="id">Идентификатор терминала</param>
        /// <param name="name">Название</param>
        /// <param name="isEnabled">Используется ли</param>
        public TerminalConfigModel(
            Guid id,
            string name,
            bool isEnabled = false)
        {
            Id = id;
            Name = name;
            // The isEnabled default of false overrides the property initializer of true, so a
            // terminal built here without the flag is disabled, while one made by the
            // parameterless constructor with no IsEnabled value stays enabled.
            IsEnabled = isEnabled;
        }

        /// <summary>
        /// Идентификатор терминала
        /// </summary>
        [XmlElement]
        public Guid Id { get; set; }

        /// <summary>
        /// Название
        /// </summary>
        [XmlElement]
        public string Name { get; set; }

        /// <summary>
        /// Используется ли
        /// </summary>
        [XmlElement]
        public bool IsEnabled { get; set; } = true;
    }
}
