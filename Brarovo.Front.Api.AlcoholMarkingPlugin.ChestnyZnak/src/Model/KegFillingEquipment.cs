using System.Collections.Generic;
using Newtonsoft.Json;


namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model
{
    /// <summary>
    /// Информация о заполняемости КЕГ
    /// </summary>
    internal sealed class KegFillingEquipment
    {
        #region Для Пивного отборщика

        /// <summary>
        /// ИНН производителя, указанный в маркируемом средстве идентификации КЕГ (если ИНН производителя и участника оборота, использующего консольно, кеги совпадают, то данный параметр не заполняется). Обязательно, если не заполнен participantKpp.
        /// </summary>
        [JsonProperty("participantInn")]
        public string ParticipantInn { get; set; }

        /// <summary>
        ///  КПП производителя, указанный в маркируемом средстве идентификации КЕГ (если КПП производителя и КПП участника оборота, использующего консольно, кеги совпадают, то данный параметр не заполняется). Обязательно, если есть заполнен participantInn.
        /// </summary>
        [JsonProperty("participantKpp")]
        public string ParticipantKpp { get; set; }

        /// <summary>
        /// Код ФИАС по месту нахождения пивного отборщика.
        /// </summary>
        [JsonProperty("fiasId")]
        public string FiasId { get; set; }

        /// <summary>
        /// Массив кодов кег
        /// </summary>
        [JsonProperty("codes")]
        public List<KegCode> KegCodes { get; set; }
        #endregion
    }
}
