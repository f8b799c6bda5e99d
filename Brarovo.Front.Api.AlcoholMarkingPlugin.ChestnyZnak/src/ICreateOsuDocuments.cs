using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

// ReSharper disable once CheckNamespace

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak
{
    /// <summary>
    /// Operations a screen uses to manage OSU marking documents and report their errors.
    /// </summary>
    public interface ICreateOsuDocuments
    {
        void SendSelectedDocuments(params Guid[] ids);

        void DeleteSelectedDocument(Guid documentId);

        /// <summary>
        /// Marked NotNull and Pure: always returns a string, possibly empty, and has no side
        /// effects.
        /// </summary>
        [NotNull]
        [Pure]
        string GetCommonError();

        /// <summary>
        ///  Создать документы для ОСУ
        /// </summary>
        void CreateOsuDocuments();

        /// <summary>
        /// Проверить передачу по ОСУ
        /// </summary>
        void CheckOsuDocumentsState(IReadOnlyCollection<IChestnyZnakOsuDocumentEntityItem> documents = null);
    }
}
