/*
 * Handles per-product bottle entry for strong-alcohol inventarisation: the user picks a product,
 * enters a bottle count on a numpad, edits each bottle's leftover volume, and confirms to store
 * the result in InventariseProducts, after which the draft is saved. BottleVolumes is the working
 * list for SelectedProduct, while InventariseProducts holds committed products. The flags
 * IsShowInventariseProducts, IsAddProduct and IsEditProductBottles switch between the product list
 * and bottle editing. Every user choice goes through a popup assigned to PopupContent whose
 * callback does the work. When the working list would be empty, a row with ProductId Guid.Empty is
 * kept in it, and bottle counts exclude that row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Message;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Inventarisation;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Inventarisation.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Dto;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation
{
    /// <summary>
    /// Модель представления для инвентаризации крепкого алкоголя.
    /// </summary>
    public sealed partial class InventarisationViewModel : WindowViewModelBase<IInventarisationViewModel>, IInventarisationViewModel
    {
        /// <summary>
        /// Starts bottle entry for a product picked from the bottling list. It refuses a product
        /// already in InventariseProducts or one without active available volume, then asks for a
        /// bottle count from 0 to 100.
        /// </summary>
        internal void AddBottleForProduct(IStrongAlcoholProductForBottling chosenProduct)
        {
            const int MaxInputValue = 100; // Максимум 100 бутылок

            // Product ids in InventariseProducts must stay unique, because the SingleOrDefault and
            // Single lookups below rely on it.
            if (InventariseProducts.Any(x => x.Id == chosenProduct.ProductId))
            {
                deps.Log.Value.Info($"Product '{chosenProduct.Name}' already added for inventarisation!");
                PopupContent = new OkMessageViewModel(
                    UIResources.Warning,
                    UIResources.ChosenAlreadyAddedProductForInventarisation,
                    GoToPreviousContent);
                return;
            }

            // Вместо получения всех продуктов, получаем в нужном состоянии поштучно
            deps.StrongAlcoholDataOperations.Value.ActualizeIsActiveInFrontExciseStamps(new[] { chosenProduct.ProductId });

            // The single-product refresh above runs before this query because the query filters on
            // IsActiveInFront. The check fails when no open-for-bottling entry for this product
            // has available volume and is active.
            if (deps.OpenForBottlingDbOperations.Value.GetAllOpenForBottlingProducts()
                .Where(x => x.ContainsAvailableVolume() && x.IsActiveInFront)
                .All(x => x.ProductId != chosenProduct.ProductId))
            {
                deps.Log.Value.Error($"No available volume found for product: {chosenProduct.Name}");
                PopupContent = new OkMessageViewModel(
                    UIResources.Error,
                    string.Format(UIResources.NoVolumeForProductFound, chosenProduct.Name),
                    GoToPreviousContent);
                return;
            }

            // A null count means the numpad was cancelled. Either branch ends with ResetScanned.
            Action<decimal?> addBottleAction = bottleCount =>
            {
                if (bottleCount != null)
                {
                    deps.Log.Value.Info($"Entered bottle count: {bottleCount}");

                    BottleVolumes.Clear();
                    // The loop compares an int with the entered decimal, so an entry of 3 creates
                    // rows "Bottle 1" to "Bottle 3" with no volume. An entry of 0 creates none,
                    // and the placeholder row is added instead.
                    for (int i = 0; i < bottleCount; i++)
                    {
                        BottleVolumes.Add(new InventariseBottleVolume
                        {
                            ProductId = chosenProduct.ProductId,
                            BottleName = $"{UIResources.Bottle} {i + 1}",
                        });
                    }

                    AddNoBottlesRowIfEmpty();

                    deps.Log.Value.Info($"Showed bottles: {bottleCount}");

                    SelectedProduct = new InventariseProduct
                    {
                        Id = chosenProduct.ProductId,
                        Name = chosenProduct.Name,
                    };
                    RebuildBottles();
                    ReSumBottlesCount();

                    IsShowInventariseProducts = false;
                }
                else
                {
                    deps.Log.Value.Info("Pressed cancel");
                }
                ResetScanned();
            };

            PopupContent = new NumpadViewModel(
                addBottleAction,
                false,
                default,
                UIResources.EnterBottleCount,
                chosenProduct.Name,
                default,
                0m,
                MaxInputValue);
        }
        
        /// <summary>
        /// Keeps BottleVolumes non-empty with a placeholder row. Because its ProductId is
        /// Guid.Empty, every bottle count in this class skips it.
        /// </summary>
        internal void AddNoBottlesRowIfEmpty()
        {
            if (BottleVolumes.Any())
            {
                return;
            }

            BottleVolumes.Add(new InventariseBottleVolume
            {
                ProductId = Guid.Empty,
                BottleName = null,
            });
        }

        /// <summary>
        /// Renames every row, including a placeholder, by its position. For example, after the
        /// second of three bottles is deleted, the remaining two become "Bottle 1" and "Bottle 2".
        /// </summary>
        internal void RebuildBottles()
        {
            deps.Log.Value.Info($"Rebuilt bottles count to: {BottleVolumes.Count}");

            for (int i = 0; i < BottleVolumes.Count; i++)
            {
                BottleVolumes[i].BottleName = $"{UIResources.Bottle} {i + 1}";
            }
        }

        /// <summary>
        /// Commits the working bottle list for SelectedProduct. It inserts a new product or
        /// replaces an existing product's bottles, then clears the working list and returns to the
        /// product list.
        /// </summary>
        internal void AddProductBottlesForInventarisation()
        {
            IsShowInventariseProducts = true;
            IsAddProduct = false;

            // SingleOrDefault throws if two products share an id, which AddBottleForProduct
            // prevents.
            var existent = InventariseProducts.SingleOrDefault(x => x.Id == SelectedProduct.Id);

            if (existent == null)
            {
                deps.Log.Value.Info(
                    $"Added product id: {SelectedProduct.Id}, name: {SelectedProduct.Name}, volume: {BottleVolumesSum}, bottle count: {bottleVolumes.Where(x => x.ProductId != Guid.Empty).Count()} ");
                // ToList copies the rows into a new list, so the BottleVolumes.Clear() below does
                // not empty the stored product. A placeholder row, if present, is copied too.
                InventariseProducts.Add(new InventariseProduct
                {
                    Id = SelectedProduct.Id,
                    Name = SelectedProduct.Name,
                    BottleVolumes = BottleVolumes.ToList(),
                });
            }
            else
            {
                // This log shows the product's previous volume and bottle count, because it runs
                // before the list is replaced.
                deps.Log.Value.Info(
                    $"Changed product id: {existent.Id}, name: {existent.Name}, volume: {existent.TotalVolume}, bottle count: {existent.BottleVolumes.Count} ");
                existent.BottleVolumes = BottleVolumes.ToList();
            }

            BottleVolumes.Clear();
            ReSumBottlesCount();

            IsEditProductBottles = false;

            OperationMessage = UIResources.ProductAddedForInventarisation;

        }

        /// <summary>
        /// Opens a numpad (0 to 10000 ml) that starts at the bottle's current volume. The same
        /// popup's delete action removes the bottle.
        /// </summary>
        internal void ChangeProductVolume(IInventariseBottleVolume inventariseBottleVolume)
        {
            if (inventariseBottleVolume == null)
            {
                return;
            }

            const int MaxInputValue = 10000;

            deps.Log.Value.Info($"Selected to change: {inventariseBottleVolume.BottleName}, {inventariseBottleVolume.Volume ?? 0} ml");

            Action<decimal?> changeVolume = volume =>
            {
                if (volume != null)
                {
                    deps.Log.Value.Info($"Entered volume: {volume ?? 0}");

                    // The cast drops any fractional part, so 250.7 is stored as 250.
                    inventariseBottleVolume.Volume = (int)volume;
                    ReSumBottlesCount();

                    // Each volume change is saved to the draft straight away.
                    SaveDraft();
                }
                else
                {
                    PluginButtonPressLogger.LogPressedButton(UIResources.Cancel);
                }
                ResetScanned();
            };

            PopupContent = new NumpadViewModel(
                changeVolume,
                false,
                inventariseBottleVolume.Volume ?? 0,
                UIResources.EnterBottleLeftOvers,
                inventariseBottleVolume.BottleName,
                () =>
                {
                    deps.Log.Value.Info($"Deleted selected bottle '{inventariseBottleVolume.BottleName}': {inventariseBottleVolume.Volume ?? 0} ml");
                    BottleVolumes.Remove(inventariseBottleVolume);

                    AddNoBottlesRowIfEmpty();

                    RebuildBottles();
                    ReSumBottlesCount();
                    ResetScanned();
                },
                0m,
                MaxInputValue);
        }

        /// <summary>
        /// Recomputes BottleVolumesSum, counting a missing volume as 0. Unless isInitializing is
        /// set, it also updates OperationMessage.
        /// </summary>
        internal void ReSumBottlesCount(bool isInitializing = false)
        {
            BottleVolumesSum = BottleVolumes.Sum(x => x.Volume ?? 0);

            if (!isInitializing)
            {
                // Any() is true when only the placeholder is present, so the message then reports
                // 0 bottles. ClearedBottles appears only when the list is truly empty.
                OperationMessage = BottleVolumes.Any()
                    ? string.Format(UIResources.BottleCount, BottleVolumes.Where(x => x.ProductId != Guid.Empty).Count())
                    : UIResources.ClearedBottles;
            }

            deps.Log.Value.Info($"Total bottles volumes: {bottleVolumesSum} ml");
        }

        /// <summary>
        /// Asks for confirmation showing the product name, the bottle count without the
        /// placeholder, and the total ml. It does nothing when no product is selected.
        /// </summary>
        internal void Approve()
        {
            PluginButtonPressLogger.LogPressedButton(UIResources.Approve);

            if (SelectedProduct == null)
            {
                return;
            }

            var totalCount = BottleVolumes.Sum(x => x.Volume ?? 0);

            PopupContent = new YesNoMessageViewModel(
                UIResources.Inventarisation,
                string.Format(
                    UIResources.BottleTotalInventarisation,
                    SelectedProduct.Name,
                    BottleVolumes.Where(x => x.ProductId != Guid.Empty).Count(),
                    totalCount),
                yes =>
                {
                    deps.Log.Value.Info($"Selected " + (yes ? "yes" : "cancel"));

                    if (yes)
                    {
                        // The product is committed before SaveDraft so that the saved draft
                        // includes it.
                        AddProductBottlesForInventarisation();
                        SaveDraft();
                    }
                    ResetScanned();
                },
                UIResources.Approve,
                UIResources.Cancel,
                false,
                true);
        }

        /// <summary>
        /// Lets the user change the bottle count of the selected product. The numpad starts at the
        /// current row count, which includes a placeholder if one is present.
        /// </summary>
        internal void ChangeBottles()
        {
            const int MaxInputValue = 100; // Максимум 100 бутылок

            deps.Log.Value.Info($"Pressed change bottles of product: {SelectedProduct.Id}, name: {SelectedProduct.Name}");

            Action<decimal?> changeBottle = bottleCount =>
            {
                if (bottleCount != null)
                {
                    deps.Log.Value.Info($"Entered bottle count: {bottleCount}");
                    // Only bottles with a volume above 0 carry their volume into the rebuilt list.
                    // Empty bottles are dropped and recreated as blank rows.
                    var bottlesWithVolumes = BottleVolumes.Where(x => x.Volume.GetValueOrDefault() > 0).ToList();

                    // Cutting the count below the number of bottles that have volumes would lose
                    // volumes, so the user must confirm first. Cancel is the default choice.
                    if (bottlesWithVolumes.Count > bottleCount)
                    {
                        PopupContent = new YesNoMessageViewModel(UIResources.DeletingBottles,
                            UIResources.DeleteBottlesWithVolumeConfirmation,
                            yes =>
                            {
                                if (yes)
                                {
                                    ApplyBottleCount(bottleCount.Value, bottlesWithVolumes);
                                }
                                ResetScanned();
                            },
                            UIResources.Delete,
                            UIResources.Cancel,
                            noAsDefault: true);
                        return;
                    }

                    ApplyBottleCount(bottleCount.Value, bottlesWithVolumes);
                    ResetScanned();
                }
                else
                {
                    deps.Log.Value.Info("Pressed cancel");
                    ResetScanned();
                }
            };

            PopupContent = new NumpadViewModel(
                changeBottle, 
                false,
                BottleVolumes.Count, 
                UIResources.EnterExistingProductBottleCount, 
                SelectedProduct.Name, 
                default,
                0m,
                MaxInputValue);
        }

        /// <summary>
        /// Rebuilds BottleVolumes with bottleCount rows. The first rows take the kept volumes in
        /// their original order. Example: volumes [500, 0, 300] give kept [500, 300]. A count of 4
        /// yields 500, 300, empty, empty. A count of 1 (after confirmation) yields only 500.
        /// </summary>
        internal void ApplyBottleCount(decimal bottleCount, List<IInventariseBottleVolume> bottlesWithVolumes)
        {
            BottleVolumes.Clear();
            for (int i = 0; i < bottleCount; i++)
            {
                BottleVolumes.Add(new InventariseBottleVolume
                {
                    ProductId = SelectedProduct.Id,
                    BottleName = $"{UIResources.Bottle} {i + 1}",
                    Volume = bottlesWithVolumes.Count > 0 && i < bottlesWithVolumes.Count
                        ? bottlesWithVolumes[i].Volume
                        : default(int?)
                });
            }

            AddNoBottlesRowIfEmpty();
            RebuildBottles();
            ReSumBottlesCount();
        }

        /// <summary>
        /// Removes the selected product from InventariseProducts after confirmation and saves the
        /// draft.
        /// </summary>
        private void DeleteProduct()
        {
            PluginButtonPressLogger.LogPressedButton(UIResources.DeleteProduct);

            PopupContent = new YesNoMessageViewModel(
                UIResources.DeletingProduct,
                UIResources.DeleteProductConfirmation,
                yes =>
                {
                    deps.Log.Value.Info($"Selected '{(yes ? UIResources.Approve : UIResources.Cancel)}'");

                    if (yes)
                    {
                        // Single throws unless the selected product was already committed. This
                        // action therefore assumes SelectedProduct is in the list.
                        var existent = InventariseProducts.Single(x => x.Id == SelectedProduct.Id);
                        InventariseProducts.Remove(existent);

                        IsEditProductBottles = false;
                        // The product list stays visible only while products remain. When none
                        // remain, the message is cleared instead of reporting the deletion.
                        IsShowInventariseProducts = InventariseProducts.Any();

                        deps.Log.Value.Info($"Deleted product id: {existent.Id}, name: {existent.Name},  volume: {existent.TotalVolume}");
                        BottleVolumes.Clear();
                        ReSumBottlesCount();

                        OperationMessage = IsShowInventariseProducts
                            ? UIResources.ProductDeletedFromInventarisation
                            : null;

                        SaveDraft();     
                    }
                    ResetScanned();
                },
                UIResources.Approve,
                UIResources.Cancel,
                false,
                true);
        }

        /// <summary>
        /// Discards unsaved bottle edits and returns to the product list. The draft is not written.
        /// </summary>
        private void CancelAddProduct()
        {
            PluginButtonPressLogger.LogPressedButton(UIResources.Cancel);

            PopupContent = new YesNoMessageViewModel(
                UIResources.CancelChanges,
                UIResources.ApproveCancelChanges,
                yes =>
                {
                    deps.Log.Value.Info($"Selected '{(yes ? "yes" : "no")}'");

                    if (yes)
                    {
                        IsShowInventariseProducts = true;
                        IsAddProduct = false;
                        IsEditProductBottles = false;
                        BottleVolumes.Clear();
                        ReSumBottlesCount();
                        OperationMessage = null;
                    }
                    // The popup is closed whatever was chosen. Unlike the other handlers, this one
                    // does not call ResetScanned.
                    PopupContent = null;
                });
        }
        
        /// <summary>
        /// Clears either all committed products (product list shown) or only the working bottle
        /// rows (bottle editing), and picks the popup title and text to match.
        /// </summary>
        private void Clear()
        {
            PluginButtonPressLogger.LogPressedButton(UIResources.Clear);

            var title = IsShowInventariseProducts ? UIResources.Clearing : null;
            var message = IsShowInventariseProducts ? UIResources.ClearInventarisationProducts : UIResources.ClearBottleVolumes;

            PopupContent = new YesNoMessageViewModel(
                title,
                message,
                yes =>
                {
                    deps.Log.Value.Info($"Selected " + (yes ? "yes" : "no"));

                    if (yes)
                    {
                        // Product-list mode also hides the list and saves the now-empty draft. It
                        // returns early so the bottle-only branch below does not run.
                        if (IsShowInventariseProducts)
                        {
                            deps.Log.Value.Info("Inventarise products cleared");
                            InventariseProducts.Clear();
                            IsShowInventariseProducts = false;
                            BottleVolumes.Clear();
                            ReSumBottlesCount();
                            OperationMessage = null;
                            SaveDraft();
                            ResetScanned();
                            return;
                        }

                        // Bottle-only mode empties the rows without adding a placeholder and does
                        // not save the draft. The sum becomes 0 here.
                        BottleVolumes.Clear();
                        RebuildBottles();
                        ReSumBottlesCount();
                        OperationMessage = UIResources.ClearedBottles;
                        BottleVolumesSum = 0;
                        deps.Log.Value.Info("Cleared bottles");
                    }
                    ResetScanned();
                },
                UIResources.Clear,
                UIResources.Cancel,
                noAsDefault: true);
        }
    }
}
