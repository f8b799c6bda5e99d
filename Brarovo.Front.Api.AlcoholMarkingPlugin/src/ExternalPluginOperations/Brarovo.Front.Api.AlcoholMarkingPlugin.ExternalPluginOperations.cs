/*
 * Exposes the plugin's stored data to outside callers: order sale data, local return volumes, menu
 * item product info, excise stamp flags, packed beer mark sales, beer write-off acts and the
 * inventarisation draft lock. Each operation reaches its store through the Value of a dependency
 * held on deps. Overloads that take DTOs, arrays or request objects turn a null input into an
 * empty one, build entity items or tuples, and pass them on to the typed overloads. Some calls go
 * through ExecuteOperation, which keeps repeated failures out of the log and rethrows them.
 * Operations that change data return an empty byte array, and the static ToDto and ToJsonDto
 * helpers copy entity fields into transfer objects.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations {
	using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
	using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak;
	using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Entity;
	using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
	using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces;
	using Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts;
	using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
	using Brarovo.Front.Api.AlcoholMarkingPlugin.Utm;
	using Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.CompilerServices;
	using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers;

	public partial class ExternalPluginOperations : IDisposable {

		#region Методы доступа к данным сайдкара
		/// <summary>
		/// Runs inside ExecuteOperation, so a failure is logged under the name GetOrderSaleData and
		/// rethrown as a plain Exception that carries only the original message.
		/// </summary>
		internal IList<IOrderSaleDataEntityItem> GetOrderSaleData(Guid orderId) {
			return ExecuteOperation(() => deps.OrderSaleDataDbOperations.Value.GetOrderSaleData(orderId));
		}

		/// <summary>
		/// Returns every stored sale row, not only those of one order, and reports failures the
		/// same way as the per-order read.
		/// </summary>
		internal IList<IOrderSaleDataEntityItem> GetAllOrderSaleData() {
			return ExecuteOperation(() => deps.OrderSaleDataDbOperations.Value.GetAllOrderSaleData());
		}

		/// <summary>
		/// The lambda returns an empty array only because ExecuteOperation needs a result type; the
		/// caller gets no data back, just success or an exception.
		/// </summary>
		internal byte[] AddOrderSaleData(IReadOnlyCollection<IOrderSaleDataEntityItem> orderSaleDataEntityItems) {
			return ExecuteOperation(() => {
				deps.OrderSaleDataDbOperations.Value.AddOrderSaleData(orderSaleDataEntityItems);
				return Array.Empty<byte>();
			});
		}

		/// <summary>
		/// Each tuple names an existing row by Id and carries its new closed and cocktail volumes.
		/// </summary>
		internal byte[] UpdateOrderSaleData(IReadOnlyCollection<(Guid Id, int ClosedVolume, int CocktailsVolume)> orderSaleDataEntityItems) {
			return ExecuteOperation(() => {
				deps.OrderSaleDataDbOperations.Value.UpdateOrderSaleData(orderSaleDataEntityItems);
				return Array.Empty<byte>();
			});
		}

		/// <summary>
		/// Goes through ExecuteOperation like the other sale-data writes, so an error repeated in a
		/// row is logged only once.
		/// </summary>
		internal byte[] RemoveOrderSaleData(IReadOnlyCollection<Guid> orderSaleDataIds) {
			return ExecuteOperation(() => {
				deps.OrderSaleDataDbOperations.Value.RemoveOrderSaleData(orderSaleDataIds);
				return Array.Empty<byte>();
			});
		}

		/// <summary>
		/// Passes the ids straight to the store, which marks those rows as sent to the server.
		/// </summary>
		internal byte[] SetSentToServerData(IReadOnlyCollection<Guid> entityIds) {
			return ExecuteOperation(() => {
				deps.OrderSaleDataDbOperations.Value.SetSentToServerData(entityIds);
				return Array.Empty<byte>();
			});
		}

		/// <summary>
		/// The DTO list is mapped here. A null list becomes empty and null entries are dropped. The
		/// call at the end binds to the IReadOnlyCollection overload because
		/// List&lt;IOrderSaleDataEntityItem&gt; implements it, so this overload does not call
		/// itself.
		/// </summary>
		internal byte[] AddOrderSaleData(List<OrderSaleDataDto> orderSaleDataEntityItems) {
			var mappedData = (orderSaleDataEntityItems ?? new List<OrderSaleDataDto>())
				.Where(x => x != null)
				.Select(dto => {
					var entity = new OrderSaleDataEntityItem(
						dto.ProductId,
						dto.MenuItemId,
						dto.OrderId,
						dto.ExciseStamp,
						dto.ChequeDate,
						dto.ClosedVolume,
						dto.CocktailsVolume,
						dto.IsSentToServer,
						dto.CashRegisterId);
					// An empty Guid in the DTO means no id was supplied, so the entity keeps the
					// Id it was built with.
					if (dto.Id != Guid.Empty) entity.Id = dto.Id;
					return (IOrderSaleDataEntityItem)entity;
				}).ToList();

			return AddOrderSaleData(mappedData);
		}

		/// <summary>
		/// Builds tuples in the order Id, ClosedVolume, CocktailsVolume, matching the tuple
		/// overload. A null array becomes an empty list, so the store receives zero updates.
		/// </summary>
		internal byte[] UpdateOrderSaleData(OrderSaleDataUpdateDto[] orderSaleDataEntityItems) {
			var mappedData = (orderSaleDataEntityItems ?? Array.Empty<OrderSaleDataUpdateDto>())
				.Select(x => (x.Id, x.ClosedVolume, x.CocktailsVolume))
				.ToList();

			return UpdateOrderSaleData(mappedData);
		}

		/// <summary>
		/// Without the cast the Guid[] argument would bind back to this same overload and recurse
		/// forever; the cast sends it to the IReadOnlyCollection version.
		/// </summary>
		internal byte[] RemoveOrderSaleData(Guid[] orderSaleDataIds) {
			return RemoveOrderSaleData((IReadOnlyCollection<Guid>)(orderSaleDataIds ?? Array.Empty<Guid>()));
		}

		/// <summary>
		/// The cast does the same job here: it picks the collection overload instead of this array
		/// overload.
		/// </summary>
		internal byte[] SetSentToServerData(Guid[] entityIds) {
			return SetSentToServerData((IReadOnlyCollection<Guid>)(entityIds ?? Array.Empty<Guid>()));
		}

		/// <summary>
		/// Not wrapped in ExecuteOperation, so store exceptions reach the caller unchanged and are
		/// not logged here.
		/// </summary>
		internal IReadOnlyCollection<ILocalReturnVolumeEntityItem> GetLocalReturnVolume() {
			return deps.LocalReturnVolumeDbOperations.Value.GetLocalReturnVolumes();
		}

		/// <summary>
		/// Calls the store directly, with no error tracking, and returns an empty array to signal
		/// completion.
		/// </summary>
		internal byte[] AddLocalReturnVolumes(IReadOnlyCollection<ILocalReturnVolumeEntityItem> entityItems) {
			deps.LocalReturnVolumeDbOperations.Value.AddLocalReturnVolumes(entityItems);

			return Array.Empty<byte>();
		}

		/// <summary>
		/// Uses the same mapping rules as the sale-data DTO overload: a null list becomes empty,
		/// null items are skipped, and an Id is copied only when it is non-empty.
		/// </summary>
		internal byte[] AddLocalReturnVolumes(List<LocalReturnVolumeDto> entityItems) {
			var mapped = (entityItems ?? new List<LocalReturnVolumeDto>())
				.Where(x => x != null)
				.Select(dto => {
					var entity = new LocalReturnVolumeEntityItem(dto.ProductId, dto.CocktailsVolume);
					if (dto.Id != Guid.Empty) entity.Id = dto.Id;
					return (ILocalReturnVolumeEntityItem)entity;
				}).ToList();

			return AddLocalReturnVolumes(mapped);
		}

		/// <summary>
		/// The cast on the final call makes it bind to the overload that takes a collection of
		/// interface items rather than this DTO-list overload.
		/// </summary>
		internal byte[] UpdateMenuItemProductInfos(List<MenuItemProductInfoDto> newProducts) {
			var mapped = (newProducts ?? new List<MenuItemProductInfoDto>())
				.Where(x => x != null)
				.Select(dto => {
					var entity = new MenuItemProductInfoEntityItem(
						dto.RawProductId,
						dto.RawProductArt,
						dto.RawProductName,
						dto.MenuItemId,
						dto.SizeId,
						dto.Volume,
						dto.Comment,
						dto.AlcoholProductType,
						dto.Expiration,
						dto.IsUse);
					if (dto.Id != Guid.Empty) entity.Id = dto.Id;
					return (IMenuItemProductInfoEntityItem)entity;
				}).ToList();

			return UpdateMenuItemProductInfos((IReadOnlyCollection<IMenuItemProductInfoEntityItem>)mapped);
		}

		/// <summary>
		/// Reduces each update to an (Id, IsUse) pair; the cast makes the forward reach the
		/// tuple-collection overload.
		/// </summary>
		internal byte[] UpdateMenuItemProductInfosIsUse(MenuItemProductInfoIsUseUpdateDto[] productsUpdates) {
			var mapped = (productsUpdates ?? Array.Empty<MenuItemProductInfoIsUseUpdateDto>())
				.Select(x => (x.Id, x.IsUse))
				.ToList();

			return UpdateMenuItemProductInfosIsUse((IReadOnlyCollection<(Guid, bool)>)mapped);
		}

		/// <summary>
		/// The excise stamps are copied into a List before being passed on; every other field of
		/// the request is forwarded unchanged.
		/// </summary>
		internal byte[] AddOpenForBottling(AddOpenForBottlingRequest request) {
			var exciseStamps = (request?.ExciseStamps ?? Array.Empty<string>()).ToList();

			return AddOpenForBottling(
				request.ProductId,
				request.ProductName,
				exciseStamps,
				request.Ean,
				request.OpeningDate,
				request.Volume);
		}

		/// <summary>
		/// A null request becomes an empty stamp set with IsActive false, so nothing is marked
		/// active.
		/// </summary>
		internal byte[] UpdateExciseStampsAvailabilityInUtm(UpdateExciseStampsAvailabilityRequest request) {
			return UpdateExciseStampsAvailabilityInUtm((IReadOnlyCollection<string>)(request?.ExciseStamps ?? Array.Empty<string>()), request?.IsActive ?? false);
		}

		/// <summary>
		/// Same null handling as the UTM variant, but it changes the front-side availability flag
		/// instead.
		/// </summary>
		internal byte[] UpdateExciseStampsAvailabilityInFront(UpdateExciseStampsAvailabilityRequest request) {
			return UpdateExciseStampsAvailabilityInFront((IReadOnlyCollection<string>)(request?.ExciseStamps ?? Array.Empty<string>()), request?.IsActive ?? false);
		}

		/// <summary>
		/// A missing request or missing flag defaults IsSentToServer to false.
		/// </summary>
		internal byte[] UpdateExciseStampsIsSentToServer(UpdateExciseStampsIsSentToServerRequest request) {
			return UpdateExciseStampsIsSentToServer((IReadOnlyCollection<string>)(request?.ExciseStamps ?? Array.Empty<string>()), request?.IsSentToServer ?? false);
		}
        /// <summary>
        /// These ToDto overloads copy an entity into its transfer type field by field; the compiler
        /// picks the right one from the entity interface type of the argument.
        /// </summary>
        private static TapKegDto ToDto(ITapKegEntityItem x) => new TapKegDto {
			Id = x.Id,
			Name = x.Name,
			ProductId = x.ProductId,
			CommodityMark = x.CommodityMark,
			DateTime = x.DateTime,
			Expiration = x.Expiration,
			Volume = x.Volume
		};

		/// <summary>
		/// Has the same fields as ToDto for tap kegs, but fills the JSON-specific DTO type.
		/// </summary>
		private static TapKegJsonDto ToJsonDto(ITapKegEntityItem x) => new TapKegJsonDto {
			Id = x.Id,
			Name = x.Name,
			ProductId = x.ProductId,
			CommodityMark = x.CommodityMark,
			DateTime = x.DateTime,
			Expiration = x.Expiration,
			Volume = x.Volume
		};

		private static AmountDto ToDto(IAmountEntityItem x) => new AmountDto {
			Id = x.Id,
			Value = x.Value
		};

		private static ChestnyZnakDocumentInfoDto ToDto(IChestnyZnakDocumentInfoEntityItem x) => new ChestnyZnakDocumentInfoDto {
			Id = x.Id,
			ProductId = x.ProductId,
			CommodityMark = x.CommodityMark,
			ConnectDateTime = x.ConnectDateTime,
			ExpirationDateTime = x.ExpirationDateTime,
			RequestDateTime = x.RequestDateTime,
			ChestnyZnakDocumentId = x.ChestnyZnakDocumentId,
			ChestnyZnakState = x.ChestnyZnakState,
			ChestnyZnakErrorDescription = x.ChestnyZnakErrorDescription,
			BaseDocumentId = x.BaseDocumentId,
			EgaisSendState = x.EgaisSendState,
			Volume = x.Volume
		};

		private static KegAlcoholProductDto ToDto(IKegAlcoholProductEntityItem x) => new KegAlcoholProductDto {
			ProductId = x.ProductId
		};

		private static MenuItemProductInfoDto ToDto(IMenuItemProductInfoEntityItem x) => new MenuItemProductInfoDto {
			Id = x.Id,
			RawProductId = x.RawProductId,
			RawProductArt = x.RawProductArt,
			RawProductName = x.RawProductName,
			MenuItemId = x.MenuItemId,
			SizeId = x.SizeId,
			Volume = x.Volume,
			Comment = x.Comment,
			IsUse = x.IsUse,
			AlcoholProductType = x.AlcoholProductType,
			Expiration = x.Expiration
		};

		/// <summary>
		/// Unlike the plain ToDto, this JSON variant stores AlcoholProductType as its int value.
		/// </summary>
		private static MenuItemProductInfoJsonDto ToJsonDto(IMenuItemProductInfoEntityItem x) => new MenuItemProductInfoJsonDto {
			Id = x.Id,
			RawProductId = x.RawProductId,
			RawProductArt = x.RawProductArt,
			RawProductName = x.RawProductName,
			MenuItemId = x.MenuItemId,
			SizeId = x.SizeId,
			Volume = x.Volume,
			Comment = x.Comment,
			IsUse = x.IsUse,
			AlcoholProductType = (int)x.AlcoholProductType,
			Expiration = x.Expiration
		};

		private static OpenForBottlingDto ToDto(IOpenForBottlingEntityItem x) => new OpenForBottlingDto {
			Id = x.Id,
			ProductId = x.ProductId,
			Name = x.Name,
			ExciseStamp = x.ExciseStamp,
			Ean = x.Ean,
			OpeningDate = x.OpeningDate,
			Volume = x.Volume,
			CocktailsVolume = x.CocktailsVolume,
			VolumeInClosedOrder = x.VolumeInClosedOrder,
			IsActiveInUtm = x.IsActiveInUtm,
			IsActiveInFront = x.IsActiveInFront,
			LastOperationDate = x.LastOperationDate,
			IsSentToServer = x.IsSentToServer
		};

		private static ChestnyZnakOsuDocumentDto ToDto(IChestnyZnakOsuDocumentEntityItem x) => new ChestnyZnakOsuDocumentDto {
			Id = x.Id,
			CreationDateTime = x.CreationDateTime,
			RequestDateTime = x.RequestDateTime,
			ProductGroup = x.ProductGroup,
			DocumentId = x.DocumentId,
			State = x.State,
			ErrorDescription = x.ErrorDescription
		};

		private static CommonMarkSaleDto ToDto(ICommonMarkSaleEntityItem x) => new CommonMarkSaleDto {
			Id = x.Id,
			Gtin = x.Gtin,
			ProductId = x.ProductId,
			Amount = x.Amount,
			SaleDateTime = x.SaleDateTime,
			OrderId = x.OrderId,
			ChequeNumber = x.ChequeNumber,
			CafeSessionNumber = x.CafeSessionNumber,
			ProductGroup = x.ProductGroup,
			DocumentId = x.DocumentId
		};

		private static ChestnyZnakWithdrawalDocumentDto ToDto(IChestnyZnakWithdrawalDocumentEntityItem x) => new ChestnyZnakWithdrawalDocumentDto {
			Id = x.Id,
			CreationDateTime = x.CreationDateTime,
			RequestDateTime = x.RequestDateTime,
			WithdrawalReason = x.WithdrawalReason,
			ProductGroup = x.ProductGroup,
			DocumentId = x.DocumentId,
			State = x.State,
			ErrorDescription = x.ErrorDescription,
			CommodityMarks = x.CommodityMarks,
			ConnectToTapDocumentId = x.ConnectToTapDocumentId
		};

		private static OrderSaleDataDto ToDto(IOrderSaleDataEntityItem x) => new OrderSaleDataDto {
			Id = x.Id,
			OrderId = x.OrderId,
			ProductId = x.ProductId,
			MenuItemId = x.MenuItemId,
			ExciseStamp = x.ExciseStamp,
			ChequeDate = x.ChequeDate,
			ClosedVolume = x.ClosedVolume,
			CocktailsVolume = x.CocktailsVolume,
			IsSentToServer = x.IsSentToServer,
			CashRegisterId = x.CashRegisterId
		};

		private static LocalReturnVolumeDto ToDto(ILocalReturnVolumeEntityItem x) => new LocalReturnVolumeDto {
			Id = x.Id,
			CocktailsVolume = x.CocktailsVolume,
			ProductId = x.ProductId
		};

		private static PackedBeerMarkSaleDto ToDto(IPackedBeerMarkSaleEntityItem x) => new PackedBeerMarkSaleDto {
			Id = x.Id,
			ProductId = x.ProductId,
			SaleDateTime = x.SaleDateTime,
			OrderId = x.OrderId,
			CafeSessionNumber = x.CafeSessionNumber,
			EgaisSendState = x.EgaisSendState
		};

		/// <summary>
		/// Because of params, callers can list tuples inline; a call with no arguments sends an
		/// empty array to the store.
		/// </summary>
		internal byte[] UpdateLocalReturnVolumes(params (Guid Id, int CocktailsVolume)[] entityItems) {
			deps.LocalReturnVolumeDbOperations.Value.UpdateLocalReturnVolumes(entityItems);

			return Array.Empty<byte>();
		}

		/// <summary>
		/// Like the update above, this bypasses ExecuteOperation, so a failed delete throws with no
		/// logging here.
		/// </summary>
		internal byte[] DeleteLocalReturnVolumes(params Guid[] entityIds) {
			deps.LocalReturnVolumeDbOperations.Value.DeleteLocalReturnVolumes(entityIds);

			return Array.Empty<byte>();
		}
        #endregion

        #region Доступ к исполняемым действиям установленных плагинов
        /// <summary>
        /// CallerMemberName fills operationName with the name of the method that calls this one,
        /// for example GetOrderSaleData, and that name keys the stored error. For example, the
        /// first failure with message A is logged, a second A is not logged, a later B is logged,
        /// and the next success logs one recovery line.
        /// </summary>
        internal T ExecuteOperation<T>(Func<T> func, [CallerMemberName] string operationName = "") {
			T res;
			try {
				res = func.Invoke();
			} catch (Exception ex) {
				// ExceptionMessages builds the text that is compared with the last stored error,
				// so only a change in this text triggers a new log entry.
				var errorMessage = ex.ExceptionMessages();
				if (lastOperationErrors.IsChanged(operationName, errorMessage)) {
					deps.Log.Value.Error($"External plugin operation [{operationName}] failed " +
					                     "(the same error of the operation is not repeated in the log " +
					                     "until it changes or the operation succeeds): " +
					                     $"{errorMessage}");
				}
				// The new Exception carries only the original Message, so callers lose the
				// original exception type, stack trace and inner exceptions.
				throw new Exception(ex.Message);
			}
			// Forget clears the stored error for this operation; when it returns true, one Info
			// line records the recovery after a failure.
			if (lastOperationErrors.Forget(operationName)) deps.Log.Value.Info($"External plugin operation [{operationName}] succeeded after error.");
			return res;
		}
        #endregion
        /// <summary>
        /// Public and not wrapped in ExecuteOperation; the ids go straight to the write-off acts
        /// manager.
        /// </summary>
        public byte[] CheckForEgaisSelectedDraughtBeerDocuments(
            params Guid[] ids)
        {
            deps.CreationBeerEgaisWriteOffActsManager.Value
                .CheckForEgaisSelectedDraughtBeerDocuments(ids);
            return Array.Empty<byte>();
        }

        /// <summary>
        /// Passes the selected ids to the manager, which creates the write-off acts, and returns an
        /// empty array when the call completes.
        /// </summary>
        public byte[] CreatePackedBeerEgaisWriteOffActs(
            params Guid[] ids)
        {
            deps.CreationBeerEgaisWriteOffActsManager.Value
                .CreatePackedBeerEgaisWriteOffActs(ids);

            return Array.Empty<byte>();
        }

        /// <summary>
        /// Returns the list the store produces, with no wrapping and no conversion to DTOs.
        /// </summary>
        public List<IPackedBeerMarkSaleEntityItem> GetAllPackedBeerMarkSales() =>
            deps.PackedBeerMarkSaleDbOperations.Value.GetAllPackedBeerMarkSales();

        public List<IPackedBeerMarkSaleEntityItem> GetPackedBeerMarkSalesSendToEgais() =>
            deps.PackedBeerMarkSaleDbOperations.Value.GetPackedBeerMarkSalesSendToEgais();

        /// <summary>
        /// All sale details, including amount, go to the store unchanged; nothing is checked here.
        /// </summary>
        public byte[] CreatePackedBeerMarkSales(
            Guid productId, DateTime saleDateTime, Guid orderId,
            string cafeSessionNumber, int amount)
        {
            deps.PackedBeerMarkSaleDbOperations.Value
                .CreatePackedBeerMarkSales(productId, saleDateTime, orderId,
                    cafeSessionNumber, amount);
            return Array.Empty<byte>();
        }

        /// <summary>
        /// Removes the packed beer mark sales linked to the given order through the store, with no
        /// error tracking.
        /// </summary>
        public byte[] RemovePackedBeerMarksByOrderId(Guid orderId)
        {
            deps.PackedBeerMarkSaleDbOperations.Value
                .RemovePackedBeerMarksByOrderId(orderId);
            return Array.Empty<byte>();
        }
        /// <summary>
        /// Wrapped in ExecuteOperation, so read failures are logged and rethrown under the name
        /// GetInventarisationDraftLock.
        /// </summary>
        internal IInventarisationDraftLockEntityItem
            GetInventarisationDraftLock() =>
            ExecuteOperation(() =>
                    deps.InventarisationDraftDbOperations.Value
                        .GetInventarisationDraftLock());
    }
}
