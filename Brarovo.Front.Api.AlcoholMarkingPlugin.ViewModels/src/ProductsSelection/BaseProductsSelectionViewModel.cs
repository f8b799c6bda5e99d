/*
 * Keeps a list of product view models and a three-state "all products" flag in step with each
 * product's IsAlcoholInUse, in both directions. Setting the flag to true or false writes that
 * value to every product. A change on any product recounts the list and sets the flag to true (all
 * set), false (none set) or null (mixed). A shared isUpdating guard in DoUpdateIfNotUpdating stops
 * each direction from re-entering the other. The save command stores the derived class's
 * GetResult() in Result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Commands;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.ProductsSelection;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.ProductsSelection
{
    public abstract class BaseProductsSelectionViewModel<TViewModel, TProduct> : WindowViewModelBase<TViewModel>
        where TViewModel : IWindowViewModelBase<TViewModel>
        where TProduct : class, IProductViewModel
    {
        public sealed override string Title { get; set; } = UIResources.SettingProductKegAlcohol;
        public IReadOnlyList<TProduct> Products { get; }
        public System.Windows.Input.ICommand SaveChangesCommand { get; }

        private bool isUpdating;
        /// <summary>
        /// Null stands for a mixed selection, where some products are set and some are not.
        /// </summary>
        private bool? setAllProductsToAlcoholKeg;
        public bool? SetAllProductsToAlcoholKeg
        {
            get
            {
                return setAllProductsToAlcoholKeg;
            }

            set
            {
                // Assigning the value the flag already holds returns at once, so products are not
                // touched and no change event is raised.
                if (value == setAllProductsToAlcoholKeg)
                {
                    return;
                }

                setAllProductsToAlcoholKeg = value;
                // Products are updated before the flag's own PropertyChanged is raised, so
                // listeners see the products already in their new state.
                UpdateAllProductsToAlcoholKeg(value);

                RaisePropertyChanged(nameof(SetAllProductsToAlcoholKeg));
            }
        }


        protected BaseProductsSelectionViewModel(IEnumerable<TProduct> products)
        {
            // The input is enumerated once into a new collection, and the view model works only on
            // that copy from here on.
            Products = new ObservableCollection<TProduct>(products);
            SaveChangesCommand = new ExitWindowAfterExecutingCommand(SaveChanges);

            // An empty list satisfies All, so it starts as true. In every branch the pushed value
            // matches what the products already hold, so no product changes here.
            if (Products.All(p => p.IsAlcoholInUse))
            {
                SetAllProductsToAlcoholKeg = true;
            }
            else if (Products.Any(p => p.IsAlcoholInUse))
            {
                SetAllProductsToAlcoholKeg = null;
            }
            else
            {
                SetAllProductsToAlcoholKeg = false;
            }

            // Handlers are attached only after the initial flag is set. Each product must
            // implement INotifyPropertyChanged, or this cast throws InvalidCastException.
            foreach (var productViewModel in Products)
            {
                ((INotifyPropertyChanged)productViewModel).PropertyChanged += DocumentViewModel_PropertyChanged;
            }
        }

        /// <summary>
        /// Null, the mixed state, leaves every product as it is.
        /// </summary>
        private void UpdateAllProductsToAlcoholKeg(bool? value)
        {
            if (value == null)
            {
                return;
            }

            // Each product assignment raises PropertyChanged. The guard makes the handler return
            // early, so the flag is not recounted partway through the loop.
            DoUpdateIfNotUpdating(() =>
            {
                foreach (var product in Products)
                {
                    product.IsAlcoholInUse = value.Value;
                }
            });
        }

        /// <summary>
        /// Runs on any property change of any product, not only IsAlcoholInUse, and recounts the
        /// whole list each time.
        /// </summary>
        private void DocumentViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DoUpdateIfNotUpdating(() =>
            {
                switch (Products.Any())
                {
                    case false:
                        SetAllProductsToAlcoholKeg = false;
                        break;

                    default:
                        // Numerator counts products that are set and denominator counts those that
                        // are not. For example, three products with two set give (2, 1), which
                        // leads to null.
                        var (numerator, denominator) = Products.Aggregate((
                            numerator: 0,
                            denominator: 0
                        ), (acc, x) => x.IsAlcoholInUse
                            ? (numerator: acc.numerator + 1, denominator: acc.denominator)
                            : (numerator: acc.numerator, denominator: acc.denominator + 1));
                        
                        // No product set gives false. Otherwise, no product unset gives true, and
                        // anything else is mixed and gives null.
                        switch (numerator)
                        {
                            case 0:
                                SetAllProductsToAlcoholKeg = false;
                                break;
                            default:
                                switch (denominator)
                                {
                                    case 0:
                                        // The setter calls UpdateAllProductsToAlcoholKeg here, but
                                        // its guarded block is skipped because isUpdating is still
                                        // true, so only the flag and its event change.
                                        SetAllProductsToAlcoholKeg = true;
                                        break;

                                    default:
                                        SetAllProductsToAlcoholKeg = null;
                                        break;
                                }
                                break;
                        }
                        
                        break;
                }
            });
        }

        /// <summary>
        /// Runs the action only if no other guarded action is running. Nested calls are dropped,
        /// not queued. The finally block clears the flag even when the action throws.
        /// </summary>
        private void DoUpdateIfNotUpdating(Action action)
        {
            if (isUpdating)
            {
                return;
            }

            isUpdating = true;
            try
            {
                action();
            }
            finally
            {
                isUpdating = false;
            }
        }

        /// <summary>
        /// Stays null until the save command has run SaveChanges.
        /// </summary>
        public IReadOnlyList<TProduct> Result { get; private set; }

        private void SaveChanges() => Result = GetResult();
        /// <summary>
        /// Derived classes decide which products count as the saved result.
        /// </summary>
        protected abstract IReadOnlyList<TProduct> GetResult();
    }
}
