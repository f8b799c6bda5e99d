using System.Runtime.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model.Enums
{
    /// <summary>
    /// The EnumMember values are the strings exchanged with the API. Member names differ from them,
    /// e.g. ParseWithError is PARSE_ERROR, so a rename keeps the wire value but editing a Value
    /// does not.
    /// </summary>
    public enum DocumentStatus
    {
        /// <summary>
        /// Документ находится в обработке
        /// </summary>
        [EnumMember(Value = "IN_PROGRESS")]
        InProgress,
        /// <summary>
        /// Документ обработан успешно, в его составе нет ошибок
        /// </summary>
        [EnumMember(Value = "CHECKED_OK")]
        CheckedOk,
        /// <summary>
        /// Документ обработан успешно, в его составе есть ошибки
        /// </summary>
        [EnumMember(Value = "CHECKED_NOT_OK")]
        CheckedNotOk,
        /// <summary>
        /// Обработка документа с ошибкой
        /// </summary>
        [EnumMember(Value = "PROCESSING_ERROR")]
        ProcessingError,
        /// <summary>
        /// Не удалось обработать весь документ
        /// </summary>
        [EnumMember(Value = "PARSE_ERROR")]
        ParseWithError,
        /// <summary>
        /// Документ ожидает обработки
        /// </summary>
        [EnumMember(Value = "WAIT_FOR_CONTINUATION")]
        WaitForContinuation,
        /// <summary>
        /// Документ принят с ошибками
        /// </summary>
        [EnumMember(Value = "ACCEPTED_WITH_ERRORS")]
        AcceptedWithErrors,

        // DocumentService accepts a document checked without errors under this name.
        AcceptedSuccessfully = CheckedOk
    }
}
