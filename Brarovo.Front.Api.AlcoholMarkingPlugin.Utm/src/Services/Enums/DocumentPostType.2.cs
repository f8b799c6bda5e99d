namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Utm.Services.Enums
{
    /// <summary>
    /// Тип документа.
    /// </summary>
    internal enum DocumentPostType
    {
        /// <summary>
        /// Чек.
        /// </summary>
        Cheque,
        /// <summary>
        /// Запрос наличия акцизных марок.
        /// </summary>
        ExciseStampAvailability
    }
}
