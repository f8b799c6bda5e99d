namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model
{
    /// <summary>
    /// Прогресс отправки чеков реализации в ЧЗ.
    /// </summary>
    public sealed class OsuDocumentsSendingProgress
    {
        /// <summary>
        /// Values are stored without checks. Percent truncates: 2 of 3 processed gives 66. The long
        /// cast keeps Processed * 100 from overflowing int. Total 0 gives 100 percent and
        /// IsCompleted true.
        /// </summary>
        public OsuDocumentsSendingProgress(int total, int succeeded, int failed)
        {
            Total = total;
            Succeeded = succeeded;
            Failed = failed;
        }

        /// <summary>
        /// Всего документов подлежащих обработке.
        /// </summary>
        public int Total { get; }

        /// <summary>
        /// Успешно обработанных.
        /// </summary>
        public int Succeeded { get; }

        /// <summary>
        /// Не успешно обработанных.
        /// </summary>
        public int Failed { get; }

        /// <summary>
        /// Обработано (успешно + не успешно).
        /// </summary>
        public int Processed => Succeeded + Failed;

        /// <summary>
        /// Процент обработанных документов.
        /// </summary>
        public int Percent => Total > 0 ? (int)((long)Processed * 100 / Total) : 100;

        /// <summary>
        /// Признак того, что все документы обработаны.
        /// </summary>
        public bool IsCompleted => Processed >= Total;
    }
}
