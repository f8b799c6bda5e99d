using System;
using System.Threading.Tasks;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak
{
    /// <summary>
    /// Интерфейс для отправки ОСУ документов в ЧЗ.
    /// </summary>
    public interface IOsuDocumentsSender
    {
        /// <summary>
        /// Возвращает состояние выполнения отправки пачки ОСУ документов в ЧЗ.
        /// </summary>
        bool IsDocumentsProcessingInProgress { get; }

        /// <summary>
        /// Создание ОСУ документов в ЧЗ.
        /// </summary>
        /// <param name="progress">Обратный вызов для отчета о прогрессе.</param>
        Task CreateOsuDocumentsAsync(IProgress<OsuDocumentsSendingProgress> progress);
    }
}
