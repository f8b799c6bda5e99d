/*
 * Holds the product ID, name and volume for a product opened for bottling, and reports the outcome
 * through one callback. Approve passes a new StrongAlcoholProductForBottling built from the
 * current values, and Cancel passes null to the same callback. Changing the product opens a
 * chooser filled from the strong alcohol data operations, and changing the volume opens a numpad
 * limited to 1..10000. Closing either popup writes any picked value back through the notifying
 * setters and returns to the main popup content. All popups come from an IEditProductViewFactory,
 * which falls back to DefaultEditProductViewFactory when none is given.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Chooser;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Message;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.OpenForBottling;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Message;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.OpenForBottling
{
    /// <summary>
    /// Lets the three popups this view model opens be supplied from outside through the internal
    /// constructor; when none is supplied, the default implementation builds the concrete view
    /// models.
    /// </summary>
    internal interface IEditProductViewFactory
    {
        IOkMessageViewModel CreateOkMessage(string title, string message, Action closeAction);

        IChooserViewModel CreateChooser(
            string title,
            System.Collections.Generic.IReadOnlyCollection<IStrongAlcoholProductForBottling> items,
            Func<IStrongAlcoholProductForBottling, string> namingFunc,
            IStrongAlcoholProductForBottling selectedItem,
            Action<IStrongAlcoholProductForBottling> closeAction);

        INumpadViewModel CreateNumpad(
            Action<decimal?> closeAction,
            bool allowDecimalPlaces,
            decimal defaultValue,
            decimal? min,
            decimal? max,
            string title,
            string message);
    }

    internal sealed class DefaultEditProductViewFactory : IEditProductViewFactory
    {
        public IOkMessageViewModel CreateOkMessage(string title, string message, Action closeAction)
            => new OkMessageViewModel(title, message, closeAction, false);

        public IChooserViewModel CreateChooser(
            string title,
            System.Collections.Generic.IReadOnlyCollection<IStrongAlcoholProductForBottling> items,
            Func<IStrongAlcoholProductForBottling, string> namingFunc,
            IStrongAlcoholProductForBottling selectedItem,
            Action<IStrongAlcoholProductForBottling> closeAction)
            => new Chooser.ChooserViewModel<IStrongAlcoholProductForBottling>(
                title, items, namingFunc, selectedItem, closeAction);

        /// <summary>
        /// Reorders the arguments for NumpadViewModel: title and message come before the bounds
        /// there, and min and max are passed by name.
        /// </summary>
        public INumpadViewModel CreateNumpad(
            Action<decimal?> closeAction,
            bool allowDecimalPlaces,
            decimal defaultValue,
            decimal? min,
            decimal? max,
            string title,
            string message)
            => new NumpadViewModel(
                closeAction,
                allowDecimalPlaces,
                defaultValue,
                title,
                message,
                min: min,
                max: max);
    }

    public sealed class EditProductViewModel
        : WindowViewModelBase<IEditProductViewModel>,
            IEditProductViewModel
    {
        // ---------------------------------------------------------------------
        // Поля и свойства
        // ---------------------------------------------------------------------
        private readonly IEditProductViewModelDependencies deps;
        /// <summary>
        /// Never null after construction, because the constructor substitutes the default factory
        /// for a null argument.
        /// </summary>
        private readonly IEditProductViewFactory _viewFactory;

        private Guid productId;

        private string productName;

        private int volume;

        /// <summary>
        /// Receives the approved product, or null when the user cancels, so callers must treat null
        /// as cancellation.
        /// </summary>
        private readonly Action<StrongAlcoholProductForBottling> approvedAction;

        public override string Title { get; set; }

        public Guid ProductId
        {
            get => productId;
            private set
            {
                // Skipping equal values avoids a PropertyChanged event when, for example, the
                // chooser returns the product that was already selected.
                if (productId == value)
                    return;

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
                    return;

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
                    return;

                volume = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Fixed for the life of the instance: it has no setter and raises no change notification.
        /// </summary>
        public bool IsExciseStampEditing { get; }
        public ICommand ApproveCommand { get; }
        public ICommand DeleteExciseStampCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand ChangeProductCommand { get; }
        public ICommand ChangeVolumeCommand { get; }

        /// <summary>
        /// Builds default dependencies and lets the full constructor pick the default popup
        /// factory.
        /// </summary>
        public EditProductViewModel(
            Guid productId,
            string productName,
            int volume,
            string title,
            bool isExciseStampEditing,
            Action<StrongAlcoholProductForBottling> approvedAction,
            Action deleteCommand = null)
            : this(productId, productName, volume, title, isExciseStampEditing, approvedAction,
                new EditProductViewModelDependencies(), viewFactory: null, deleteCommand)
        {
        }

        /// <summary>
        /// Uses the given dependencies with the default popup factory.
        /// </summary>
        public EditProductViewModel(
            Guid productId,
            string productName,
            int volume,
            string title,
            bool isExciseStampEditing,
            Action<StrongAlcoholProductForBottling> approvedAction,
            IEditProductViewModelDependencies deps,
            Action deleteCommand = null)
            : this(productId, productName, volume, title, isExciseStampEditing, approvedAction,
                deps, viewFactory: null, deleteCommand)
        {
        }

        /// <summary>
        /// The only constructor that accepts a popup factory; the two public ones forward here.
        /// </summary>
        internal EditProductViewModel(
            Guid productId,
            string productName,
            int volume,
            string title,
            bool isExciseStampEditing,
            Action<StrongAlcoholProductForBottling> approvedAction,
            IEditProductViewModelDependencies deps,
            IEditProductViewFactory viewFactory,
            Action deleteCommand = null)
        {
            this.deps = deps;
            _viewFactory = viewFactory ?? new DefaultEditProductViewFactory();
            ProductId = productId;
            ProductName = productName;
            Volume = volume;
            Title = title;
            IsExciseStampEditing = isExciseStampEditing;

            // A null delete action turns this command into a no-op.
            DeleteExciseStampCommand = new Command(
                () => { deleteCommand?.Invoke(); });

            // Captures the constructor parameter rather than the field, so it does not depend on
            // the field being assigned later.
            CancelCommand = new Command(
                () => { approvedAction?.Invoke(null); });

            ApproveCommand = new Command(Approve);

            ChangeProductCommand = new Command(ChangeProduct);

            ChangeVolumeCommand = new Command(ChangeVolume);

            SetMainPopupContent();

            // Assigned last; Approve reads this field, which matters only once the commands run
            // after construction.
            this.approvedAction = approvedAction;
        }

        internal void ChangeProduct()
        {
            // The data operations are reached through a lazy Value; products and error messages
            // come back together, the errors through an out parameter.
            var products = deps.StrongAlcoholDataOperations.Value.GetOpenForBottlingData(out var errors);

            // A non-empty error list stops here without looking at products: the messages are
            // joined one per line into an error popup, and closing it returns to the previous
            // content.
            if (errors is not null && errors.Any())
            {
                PopupContent = _viewFactory.CreateOkMessage(
                    UIResources.Error,
                    string.Join(Environment.NewLine, errors),
                    GoToPreviousContent);

                return;
            }

            // Items are shown by Name. The preselected item is the first with a matching
            // ProductId, or null when the current product is not in the list.
            PopupContent = _viewFactory.CreateChooser(
                UIResources.SelectProduct,
                products,
                i => i.Name,
                products.FirstOrDefault(x => x.ProductId == ProductId),
                strongAlcoholProduct =>
                {
                    // A null result means nothing was picked, so ID and name stay as they were,
                    // but the view still returns to the main content.
                    if (strongAlcoholProduct is not null)
                    {
                        ProductId = strongAlcoholProduct.ProductId;
                        ProductName = strongAlcoholProduct.Name;
                    }

                    GotoMainPopupContent();
                });
        }

        internal void ChangeVolume()
        {
            // The numpad is opened with decimals disabled, the current Volume as its default,
            // these bounds, and the product name as its message.
            const int MinVolume = 1;
            const int MaxVolume = 10 * 1000;
            PopupContent = _viewFactory.CreateNumpad(
                enteredVolume =>
                {
                    // Logs every close, including one without a value.
                    deps.Log.Value.Info($"Entered volume: {enteredVolume}");

                    // No value means the numpad was dismissed, so Volume keeps its current value.
                    if (!enteredVolume.HasValue)
                    {
                        GotoMainPopupContent();
                        return;
                    }

                    // The explicit decimal-to-int cast drops any fraction toward zero, so 2.9
                    // becomes 2.
                    Volume = (int)enteredVolume.Value;
                    GotoMainPopupContent();
                },
                false,
                Volume,
                MinVolume,
                MaxVolume,
                UIResources.PackageVolumeMillis,
                ProductName);
        }

        /// <summary>
        /// Builds a fresh product from the three current property values; it does nothing when no
        /// callback was given.
        /// </summary>
        private void Approve()
        {
            approvedAction?.Invoke(new StrongAlcoholProductForBottling(
                ProductId,
                ProductName,
                Volume));
        }
    }
}
