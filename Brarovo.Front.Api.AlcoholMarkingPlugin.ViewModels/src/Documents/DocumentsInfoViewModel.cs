/*
 * Backs the documents window: it holds a sorted list of document rows and a status text, and it
 * exposes commands that hand document ids to actions supplied by the caller. Loading, sending,
 * deleting, recreating and checking are all done by those delegates, while this class only orders
 * the results and shows popups. All commands share the single PopupContent slot, and each one
 * replaces whatever popup is open. Each popup clears that slot through its close callback.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Documents;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Message;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Documents
{
	public sealed class DocumentsInfoViewModel : WindowViewModelBase<IDocumentsInfoViewModel>, IDocumentsInfoViewModel, IWindowViewModelBase<IDocumentsInfoViewModel>, IWindowViewModelBase, INotifyPropertyChanged
	{
		private ObservableCollection<IDocumentViewModel> documents;

		private string chestnyZnakState;

		public override string Title { get; set; } = UIResources.DocumentsInfo;

		public ObservableCollection<IDocumentViewModel> Documents
		{
			get
			{
				return documents;
			}
			set
			{
				// For a collection this check compares references, so every refresh builds a new
				// collection and raises the notification even when the contents are equal.
				if (!object.Equals(value, documents))
				{
					documents = value;
					RaisePropertyChanged("Documents");
				}
			}
		}

		public ICommand UpdateCommand { get; }

		public ICommand SendSelectedToChestnyZnakCommand { get; }

		public ICommand CheckSelectedInEgaisCommand { get; }

		public ICommand ShowDocumentInfoCommand { get; }

		public string ChestnyZnakState
		{
			get
			{
				return chestnyZnakState;
			}
			protected set
			{
				if (!object.Equals(value, chestnyZnakState))
				{
					chestnyZnakState = value;
					RaisePropertyChanged("ChestnyZnakState");
				}
			}
		}

		public bool IsKegDocument { get; }

		public bool IsSendKegBeerEgaisWriteOffActs { get; }

		public DocumentsInfoViewModel(IReadOnlyCollection<IDocumentViewModel> documents, Func<IReadOnlyCollection<IDocumentViewModel>> getDocuments, string chestnyZnakState, Func<string> getChestnyZnakState, Action<Guid[]> sendAction, Action<Guid> deleteAction, Action<Guid> recreateAction, Action<Guid[]> checkEgaisAction, bool isKegDocument = true, IConfigService configService = null)
		{
			IsKegDocument = isKegDocument;
			// Documents never requested sort first, because true sorts above false under
			// descending order; the rest follow by request time, newest first. For rows requested
			// at 10:00, not at all, and 12:00, the order is the unrequested row, then 12:00, then
			// 10:00.
			Documents = new ObservableCollection<IDocumentViewModel>(from d in documents
			orderby !d.RequestDateTime.HasValue descending, d.RequestDateTime descending
			select d);
			ChestnyZnakState = chestnyZnakState;
			UpdateCommand = new Command(delegate
			{
				// Only a refresh is guarded: if getDocuments or getChestnyZnakState throws, the
				// exception message is shown in a popup, and any value not yet replaced stays as
				// it was.
				try
				{
					Documents = new ObservableCollection<IDocumentViewModel>(from d in getDocuments()
					orderby !d.RequestDateTime.HasValue descending, d.RequestDateTime descending
					select d);
					ChestnyZnakState = getChestnyZnakState();
				}
				catch (Exception ex)
				{
					PopupContent = new OkMessageViewModel(UIResources.Error, ex.Message, delegate
					{
						PopupContent = null;
					}, isOkDefault: false);
				}
			});
			SendSelectedToChestnyZnakCommand = new Command<IReadOnlyList<IDocumentViewModel>>(delegate(IReadOnlyList<IDocumentViewModel> x)
			{
				// sendAction returns nothing, so the confirmation can only say to check later, and
				// rows change only when UpdateCommand reloads them; exceptions from the action are
				// not caught here.
				sendAction(x.Select((IDocumentViewModel d) => d.Id).ToArray());
				PopupContent = new OkMessageViewModel(UIResources.Message, UIResources.DocumentsSentCheckLater, delegate
				{
					PopupContent = null;
				}, isOkDefault: false);
			});
			CheckSelectedInEgaisCommand = new Command<IReadOnlyList<IDocumentViewModel>>(delegate(IReadOnlyList<IDocumentViewModel> x)
			{
				checkEgaisAction(x.Select((IDocumentViewModel d) => d.Id).ToArray());
				PopupContent = new OkMessageViewModel(UIResources.Message, UIResources.DocumentsCheckEgaisCheckLater, delegate
				{
					PopupContent = null;
				}, isOkDefault: false);
			});
			ShowDocumentInfoCommand = new Command<IDocumentViewModel>(delegate(IDocumentViewModel x)
			{
				// The detail popup gets the same actions and the keg flag, so operations started
				// from it reach the same handlers as the list commands.
				PopupContent = new SingleDocumentViewModel(x, sendAction, deleteAction, recreateAction, checkEgaisAction, delegate
				{
					PopupContent = null;
				}, isKegDocument);
			});
			// Read once from the given config service (the container's when none is given) when the
			// window is built; changing the setting later does not affect an open window.
			IsSendKegBeerEgaisWriteOffActs = (configService ?? ((IScope)ContainerService.Instance).Resolve<IConfigService>()).GetConfig().IsSendKegBeerEgaisWriteOffActs;
		}
	}
}
