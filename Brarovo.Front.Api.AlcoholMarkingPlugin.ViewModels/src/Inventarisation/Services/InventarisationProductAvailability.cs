/*
 * Works out which strong alcohol products a draft inventory may use. GetAvailableProducts returns
 * the open-for-bottling list. It returns an empty list when the only errors say no products are
 * configured, and null when availability is unknown. Resolve and GetNewlyUnavailable treat null as
 * unknown: Resolve falls back to the nomenclature, and GetNewlyUnavailable reports nothing.
 * GetAvailableProductsOrEmpty applies the same null-or-empty mapping to a result already fetched.
 * The dependencies are factories that are invoked on every use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Dto;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Operations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.Inventarisation.Data;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation.Services
{
	internal sealed class InventarisationProductAvailability
	{
		private readonly Func<IStrongAlcoholDataOperations> strongAlcoholDataOperations;

		private readonly Func<ICommonDbOperations> commonDbOperations;

		private readonly Func<ILogAlcoholMarkingPlugin> log;

		public InventarisationProductAvailability(Func<IStrongAlcoholDataOperations> strongAlcoholDataOperations, Func<ICommonDbOperations> commonDbOperations, Func<ILogAlcoholMarkingPlugin> log)
		{
			this.strongAlcoholDataOperations = strongAlcoholDataOperations;
			this.commonDbOperations = commonDbOperations;
			this.log = log;
		}

		public List<IStrongAlcoholProductForBottling> GetAvailableProducts()
		{
			try
			{
				List<IStrongAlcoholProductForBottling> list = strongAlcoholDataOperations.Invoke().GetOpenForBottlingData(out ICollection<string> modelErrorCollection);
				if (list != null)
				{
					return list;
				}
				// When the only errors say products are not configured, the result is a known
				// empty set rather than an unknown one.
				if (IsOnlyStrongAlcoholProductsNotConfigured(modelErrorCollection))
				{
					log.Invoke().Warn("No strong alcohol products are available for the inventarisation: all draft products are unavailable.");
					return new List<IStrongAlcoholProductForBottling>();
				}
				log.Invoke().Warn("Products available for the inventarisation are unknown (" + string.Join(", ", modelErrorCollection ?? Array.Empty<string>()) + "). Draft products are checked against the nomenclature.");
				return null;
			}
			catch (Exception ex) when (!MainTerminalConnectionHelper.IsMainTerminalUnavailable(ex))
			{
				// Exceptions that mean the main terminal is unreachable pass the filter and
				// propagate to the caller; any other failure is logged and mapped to null, meaning
				// unknown.
				log.Invoke().Error("Failed to get products available for the inventarisation. Draft products are checked against the nomenclature.", ex);
				return null;
			}
		}

		public bool IsStrongAlcoholNomenclatureEmpty()
		{
			// There is no try here, so exceptions reach the caller. The method is true only for a
			// null result with nothing but not-configured errors; a non-null empty list gives
			// false.
			if (strongAlcoholDataOperations.Invoke().GetOpenForBottlingData(out ICollection<string> errorMessages) == null)
			{
				return IsOnlyStrongAlcoholProductsNotConfigured(errorMessages);
			}
			return false;
		}

		public List<IMenuItemProductInfoEntityItem> GetNomenclature()
		{
			try
			{
				// On failure an empty nomenclature is returned, so Resolve then finds no entry and
				// uses the draft's own name.
				return commonDbOperations.Invoke().GetAllMenuItemProductInfos().ToList();
			}
			catch (Exception ex)
			{
				log.Invoke().Error("Failed to load nomenclature for inventarisation draft.", ex);
				return new List<IMenuItemProductInfoEntityItem>();
			}
		}

		public static (bool isAvailable, string name) Resolve(IInventarisationDraftProductEntityItem draftProduct, IReadOnlyCollection<IStrongAlcoholProductForBottling> availableProducts, IReadOnlyCollection<IMenuItemProductInfoEntityItem> nomenclature)
		{
			// An entry whose menu item is the raw product itself is preferred; otherwise the first
			// entry for that raw product is used.
			IMenuItemProductInfoEntityItem menuItemProductInfoEntityItem = nomenclature.FirstOrDefault((IMenuItemProductInfoEntityItem x) => x.RawProductId == draftProduct.ProductId && x.MenuItemId == x.RawProductId) ?? nomenclature.FirstOrDefault((IMenuItemProductInfoEntityItem x) => x.RawProductId == draftProduct.ProductId);
			IStrongAlcoholProductForBottling strongAlcoholProductForBottling = availableProducts?.FirstOrDefault((IStrongAlcoholProductForBottling x) => x.ProductId == draftProduct.ProductId);
			// A known available list decides availability on its own; only when it is null does
			// the nomenclature entry's IsUse decide.
			bool item = ((availableProducts != null) ? (strongAlcoholProductForBottling != null) : (menuItemProductInfoEntityItem != null && menuItemProductInfoEntityItem.IsUse));
			// The name comes from the available product first, then the nomenclature, then the
			// draft.
			string item2 = strongAlcoholProductForBottling?.Name ?? menuItemProductInfoEntityItem?.RawProductName ?? draftProduct.ProductName;
			return (isAvailable: item, name: item2);
		}

		public static List<IInventariseProduct> GetNewlyUnavailable(IEnumerable<IInventariseProduct> listProducts, IReadOnlyCollection<IStrongAlcoholProductForBottling> availableProducts, ISet<Guid> confirmedUnavailableProductIds)
		{
			// When availability is unknown, nothing is reported rather than flagging every
			// product.
			if (availableProducts == null)
			{
				return new List<IInventariseProduct>();
			}
			// If A is available, the products are A, B and C, and C is already confirmed, then the
			// result is [B].
			return (from product in listProducts
				where availableProducts.All((IStrongAlcoholProductForBottling available) => available.ProductId != product.Id) && !confirmedUnavailableProductIds.Contains(product.Id)
				select product).ToList();
		}

		public static List<IStrongAlcoholProductForBottling> GetAvailableProductsOrEmpty(List<IStrongAlcoholProductForBottling> products, ICollection<string> errorMessages)
		{
			List<IStrongAlcoholProductForBottling> list = products;
			if (products == null)
			{
				if (!IsOnlyStrongAlcoholProductsNotConfigured(errorMessages))
				{
					return null;
				}
				list = new List<IStrongAlcoholProductForBottling>();
			}
			return list;
		}

		public static bool IsOnlyStrongAlcoholProductsNotConfigured(ICollection<string> errorMessages)
		{
			// Null or empty errors give false, so a null list without errors stays unknown instead
			// of becoming empty.
			if (errorMessages != null && errorMessages.Count > 0)
			{
				return errorMessages.All((string m) => m == UIResources.StrongAlcoholProductsNotConfiguredError);
			}
			return false;
		}
	}
}
