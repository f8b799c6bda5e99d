using System;
using System.Threading.Tasks;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Results;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Services.Interfaces
{
    /// <summary>
    /// Работа с маркированной алкогольной продукцией. 
    /// </summary>
    public interface IDocumentService
    {
        /// <summary>
        /// Создание документа.
        /// </summary>
        /// <typeparam name="T">Класс документа.</typeparam>
        /// <param name="document">Документ.</param>
        /// <param name="inn">ИНН.</param>
        /// <param name="certificate">Сертификат.</param>
        /// <param name="productGroup">Товарная группа.</param>
        /// <param name="documentType">Тип документа.</param>
        /// <returns>Создан ли документ.</returns>
        Task<CreateDocumentResult> CreateDocument<T>(T document, string inn, CertificateConfigModel certificate, string productGroup, DocumentType documentType);
        /// <summary>
        /// Содержимое документа.
        /// </summary>
        /// <param name="uuid">Идентификатор документа.</param>
        /// <param name="inn">ИНН.</param>
        /// <param name="certificate">Сертификат.</param>
        /// <param name="productGroup">Товарная группа.</param>
        /// <returns>Документ.</returns>
        Task<DocumentContent> GetDocumentContent(Guid uuid, string inn, CertificateConfigModel certificate, string productGroup);
    }
}
