using System;
using System.Collections.Generic;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak
{
    /// <summary>
    /// Менеджер взаимодействия с системой Честный знак.
    /// </summary>
    public interface IChestnyZnakExchangeManager
    {
        /// <summary>
        /// Метод отправки выбранного документа на проверку в систему Честный знак.
        /// Вы можете передать сразу несколько идентификаторов, тогда они будут последовательно отправлены на проверку.
        /// </summary>
        /// <param name="ids">Идентификатор(-ы) документ(-ов) Честного знака для отправки.</param>
        void SendSelectedDocuments(params Guid[] ids);

        /// <summary>
        /// Метод удаления документа Честного знака.
        /// </summary>
        /// <param name="documentId">Идентификатор документа Честного знака.</param>
        void DeleteSelectedDocument(Guid documentId);

        /// <summary>
        /// Метод получения возможной ошибки, с которой был отмечен документ типа <paramref name="documentType"/>.
        /// </summary>
        /// <returns>Содержимое ошибки.</returns>
        string GetCommonError(DocumentType documentType);

        /// <summary>
        /// Метод создания ОСУ документов.
        /// </summary>
        void CreateOsuDocuments();

        /// <summary>
        /// Метод проверки состояния ОСУ документов с учётом маркированной алкогольной продукции.
        /// </summary>
        /// <param name="documents">Документы, чьи состояния необходимо проверить. Если не указан, запрашиваются состояния всех документов, которые можно проверить через ЧЗ API.</param>
        void CheckOsuDocumentsState(IReadOnlyCollection<IChestnyZnakOsuDocumentEntityItem> documents = null);
    }
}
