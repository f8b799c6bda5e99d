/*
 * Declares the exchange operations for marking documents: sending or deleting selected documents
 * by id, reading a common error per document type, and creating and state-checking OSU documents.
 */
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak
{
	public interface IChestnyZnakExchangeManager
	{
		void SendSelectedDocuments(params Guid[] ids);
		void DeleteSelectedDocument(Guid documentId);
		string GetCommonError(DocumentType documentType);

		void CreateOsuDocuments();
		void CheckOsuDocumentsState(IReadOnlyCollection<IChestnyZnakOsuDocumentEntityItem> documents = null);
	}
}
