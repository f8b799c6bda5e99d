/*
 * Carries one marking document's display data for the documents window. Every property except
 * CanSend is init-only, so a row is fixed once it is built, and a refresh replaces rows rather
 * than editing them. CanSend is the only mutable state and the only property that raises change
 * notification.
 */
using System;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Documents;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Documents
{
	public sealed class DocumentViewModel : BindableBase, IDocumentViewModel
	{
		private bool canSend;

		public Guid Id { get; init; }

		public string ProductName { get; init; }

		public string CommodityMark { get; init; }

		public DateTime CreationDateTime { get; init; }

		public DateTime? ExpirationDateTime { get; init; }

		public DateTime? RequestDateTime { get; init; }

		public ChestnyZnakDocumentInfoState DocumentStatus { get; init; }

		public string DocumentStatusString { get; init; }

		public string ProductGroupString { get; init; }

		public string WithdrawalReasonString { get; init; }

		public Guid? ChestnyZnakDocumentId { get; init; }

		public string ChestnyZnakErrorDescription { get; init; }

		public EgaisSendState EgaisSendState { get; init; }

		public string EgaisSendStateString { get; init; }

		public decimal? Volume { get; init; }

		public IDocumentViewModel WithdrawalDraughtBeerDocument { get; init; }

		public bool CanSend
		{
			get
			{
				return canSend;
			}
			set
			{
				if (value != canSend)
				{
					canSend = value;
					// Raised only when the value actually changes, so setting the same flag again
					// does not make bound controls redraw.
					RaisePropertyChanged("CanSend");
				}
			}
		}
	}
}
