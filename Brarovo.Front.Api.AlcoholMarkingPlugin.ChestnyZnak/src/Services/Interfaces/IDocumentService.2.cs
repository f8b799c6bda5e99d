/*
 * Declares creating a document of a given type and reading a document's content by UUID, each
 * scoped by INN, certificate and product group.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Results;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Services.Interfaces
{
	internal interface IDocumentService
	{
		Task<CreateDocumentResult> CreateDocument<T>(T document, string inn, CertificateConfigModel certificate, string productGroup, DocumentType documentType);
		Task<DocumentContent> GetDocumentContent(Guid uuid, string inn, CertificateConfigModel certificate, string productGroup);
	}
}
