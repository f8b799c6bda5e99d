/*
 * Window view model for editing a product chosen for bottling: its id, name and volume. The
 * constructor seeds the three values and wires the commands. ChangeProduct and ChangeVolume
 * replace PopupContent with a chooser or a numpad, and their callbacks write the new values back
 * before restoring the main content. Approve passes a new StrongAlcoholProductForBottling built
 * from the current values to the caller's callback, while Cancel passes default to the same
 * callback, so that one delegate covers both outcomes.
 */
using System;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Chooser;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Common.Operations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.OpenForBottling;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Message;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.OpenForBottling
{
    public sealed class EditProductViewModel : WindowViewModelBase<IEditProductViewModel>, IEditProductViewModel
    {
        /// <summary>
        /// The logger is resolved from the container on first use, which in this class happens only
        /// in the volume entry callback.
        /// </summary>
        private readonly Lazy<ILogAlcoholMarkingPlugin> log =
            new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());

        private Guid productId;
        private string productName;
        private int volume;

        /// <summary>
        /// Read only by Approve; CancelCommand captures the constructor parameter instead, so both
        /// commands reach the same delegate.
        /// </summary>
        private readonly Action<StrongAlcoholProductForBottling> approvedAction;

        public override string Title { get; set; }

        /// <summary>
        /// The three editable values share one setter pattern: an equal value returns early, so
        /// change notifications fire only for real changes.
        /// </summary>
        public Guid ProductId
        {
            get => productId;
            private set
            {
                if (productId == value)
                {
                    return;
                }

                productId = value;
                RaisePropertyChanged();
            }
        }

        public string ProductName
        {
            get => productName;
            private set
            {
                if (productName == value)
                {
                    return;
                }

                productName = value;
                RaisePropertyChanged();
            }
        }

        public int Volume
        {
            get => volume;
            private set
            {
                if (volume == value)
                {
                    return;
                }

                volume = value;
                RaisePropertyChanged();
            }
        }

        public bool IsExciseStampEditing { get; }

        public System.Windows.Input.ICommand ApproveCommand { get; }

        public System.Windows.Input.ICommand DeleteExciseStampCommand { get; }

        public System.Windows.Input.ICommand CancelCommand { get; }

        public System.Windows.Input.ICommand ChangeProductCommand { get; }

        public System.Windows.Input.ICommand ChangeVolumeCommand { get; }

        /// <summary>
        /// deleteCommand is optional, and when it is null DeleteExciseStampCommand still exists but
        /// does nothing. The values pass through the private setters, so each raises a notification
        /// unless it equals the field default (Guid.Empty, null or 0).
        /// </summary>
        public EditProductViewModel(Guid productId, string productName, int volume, string title, bool isExciseStampEditing, Action<StrongAlcoholProductForBottling> approvedAction,
            Action deleteCommand = null)
        {
            ProductId = productId;
            ProductName = productName;
            Volume = volume;
            Title = title;
            IsExciseStampEditing = isExciseStampEditing;
            DeleteExciseStampCommand = new Command(() => deleteCommand?.Invoke());
            // Cancel hands the callback a null product, which is how the caller tells it apart
            // from an approved edit.
            CancelCommand = new Command(() => approvedAction?.Invoke(default));
            ApproveCommand = new Command(Approve);
            ChangeProductCommand = new Command(ChangeProduct);
            ChangeVolumeCommand = new Command(ChangeVolume);

            SetMainPopupContent();

            this.approvedAction = approvedAction;
        }

        /// <summary>
        /// Reloads the selectable products on every call. Any error codes are joined one per line
        /// into an error popup. Otherwise a chooser lists the products by Name, with the entry
        /// matching the current ProductId preselected, or none if nothing matches.
        /// </summary>
        private void ChangeProduct()
        {
            var alcoholicProducts = ViewModelOperations.GetOpenForBottlingData(out var errorCodes);

            if (errorCodes != null && errorCodes.Any())
            {
                PopupContent = new OkMessageViewModel(UIResources.Error, string.Join(Environment.NewLine, errorCodes), GoToPreviousContent);
                return;
            }

            PopupContent = new ChooserViewModel<StrongAlcoholProductForBottling>(UIResources.SelectProduct, alcoholicProducts,
                i => i.Name, alcoholicProducts.FirstOrDefault(x => x.ProductId == ProductId), strongAlcoholProduct =>
                {
                    // A null choice keeps the current product, and the main content is restored
                    // either way.
                    if (strongAlcoholProduct != null)
                    {
                        ProductId = strongAlcoholProduct.ProductId;

                        ProductName = strongAlcoholProduct.Name;
                    }

                    GotoMainPopupContent();
                });
        }

        private void ChangeVolume()
        {
            // A null entry keeps Volume. The numpad opens prefilled with the current Volume and
            // shows the product name.
            PopupContent = new NumpadViewModel(enteredVolume =>
            {
                if (enteredVolume != null)
                {
                    log.Value.Info($"Entered volume: {enteredVolume}");

                    // Only 1 to 100_000 is accepted. For example, 250 becomes the new Volume,
                    // while 0 or 150000 shows an error and leaves Volume unchanged.
                    if (enteredVolume > 100_000 || enteredVolume == 0)
                    {
                        PopupContent = new OkMessageViewModel(UIResources.Error, string.Format(UIResources.VolumeMustBeBetween, 1, 100_000), GoToPreviousContent);
                        return;
                    }

                    Volume = (int) enteredVolume.Value;
                }

                GotoMainPopupContent();
            }, false, Volume, UIResources.PackageVolumeMillis, ProductName);
        }

        private void Approve()
        {
            approvedAction?.Invoke(new StrongAlcoholProductForBottling(ProductId, ProductName, Volume));
        }
    }
}
