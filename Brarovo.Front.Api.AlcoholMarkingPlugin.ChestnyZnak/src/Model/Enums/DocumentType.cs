using System.Runtime.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model.Enums
{
    /// <summary>
    /// The wire strings do not follow the member names: OsuDocument is LK_GTIN_RECEIPT and
    /// Withdrawal is LK_RECEIPT.
    /// </summary>
    public enum DocumentType
    {
        /// <summary>
        /// Тип документа - подключение кеги к крану
        /// </summary>
        [EnumMember(Value="CONNECT_TAP")]
        ConnectTap,
        /// <summary>
        /// Тип документа для ОСУ
        /// </summary>
        [EnumMember(Value = "LK_GTIN_RECEIPT")]
        OsuDocument,
        /// <summary>
        /// Тип документа - выбытие
        /// </summary>
        [EnumMember(Value = "LK_RECEIPT")]
        Withdrawal,

        // The names the settings screens of the plug-in use.
        DraughtBeerBalance = ConnectTap,
        Osu = OsuDocument
    }
}
