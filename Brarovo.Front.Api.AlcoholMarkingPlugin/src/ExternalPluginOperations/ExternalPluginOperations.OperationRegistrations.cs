/*
 * Exposes the plugin's operations to the host. The constructor registers each operation with the
 * registrar under the plugin name "AlcoholMarkingPlugin" and an operation name. Each handler
 * unpacks its request payload, calls the matching member of this partial class and runs that call
 * through an ExternalOperationResultHelpers wrapper given the same name. Query handlers turn
 * domain results into DTOs through ToDto overloads before returning them. Every registration
 * handle goes into one CompositeDisposable, which is stored in the subscriptions field only after
 * the last registration. Before registering anything, the constructor stores the dependencies and
 * sets the static log of ExternalOperationCallerGuard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Dependencies.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations.Contracts;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ExternalPluginOperations
{
	public partial class ExternalPluginOperations : IDisposable
	{
		/// <summary>
		/// Starts as an already completed task, so code that awaits it before any manual action has
		/// been recorded continues at once instead of hanging or hitting null. The private setter
		/// means only this class can replace it; nothing in this constructor does.
		/// </summary>
		internal Task LastManualChestnyZnakAction { get; private set; } = Task.CompletedTask;

		/// <summary>
		/// Readonly and created once per instance, so every operation on this instance shares the
		/// same LastLoggedValues object. The 200 is simply its constructor argument; what it limits
		/// is defined in that class, not here.
		/// </summary>
		private readonly LastLoggedValues lastOperationErrors = new LastLoggedValues(200);

		/// <summary>
		/// Internal, so only code in this assembly can build the object. Every registration below
		/// captures this instance through its lambdas, so the instance stays reachable from the
		/// registrar for as long as a registration is held.
		/// </summary>
		internal ExternalPluginOperations(IExternalPluginOperationsDependencies deps, IExternalOperationsRegistrar registrar)
		{
			// Stored first so that deps is already set before any handler exists that could call
			// into members reading it.
			this.deps = deps;

			// Log is reached through the type name, so it is a static member shared by every
			// instance; constructing a second instance replaces the log the first one set.
			ExternalOperationCallerGuard.Log = deps.Log.Value;

			// Called once during construction for its effect on the host; any value it returns is
			// not kept here. It runs before registration, so a throw here stops the constructor
			// before any operation is registered.
			deps.PluginOperations.Value.GetHostTerminalSettings();

			// Kept in a local until the end of the constructor. If a registration throws partway,
			// the constructor exits without assigning the field, and the handles already added
			// stay only in this local composite.
			var subscriptions = new CompositeDisposable();
			// ============================================================
			// Tap operations
			// ============================================================

			subscriptions.Add(registrar.RegisterExternalOperation<string, OperationResultDto>(
				"AlcoholMarkingPlugin", "AddTap",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "AddTap", () => { AddTap(x.Item1); }),
				jsonUnknownTypes: null));

			// The Guid payload is handed straight to RemoveTap; the name string given to the
			// wrapper matches the registered operation name, as it does in every registration
			// here, and both should change together.
			subscriptions.Add(registrar.RegisterExternalOperation<Guid, OperationResultDto>(
				"AlcoholMarkingPlugin", "RemoveTap",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "RemoveTap", () => { RemoveTap(x.Item1); }),
				jsonUnknownTypes: null));

			// x.Item1 is read without a null check, so this handler needs a non-null
			// EditTapNameRequest; a null payload throws NullReferenceException inside the delegate
			// passed to the wrapper.
			subscriptions.Add(registrar.RegisterExternalOperation<EditTapNameRequest, OperationResultDto>(
				"AlcoholMarkingPlugin", "EditTapName",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "EditTapName", () => { EditTapName(x.Item1.TapId, x.Item1.NewName); }),
				jsonUnknownTypes: null));

			// Unlike the void handlers, this delegate returns the Guid from AddKegOnTap, which is
			// why the result type is OperationResultDto<Guid>. All six request fields are passed
			// in order, with DateTime and Expiration forwarded unchanged.
			subscriptions.Add(registrar.RegisterExternalOperation<AddKegOnTapRequest, OperationResultDto<Guid>>(
				"AlcoholMarkingPlugin", "AddKegOnTap",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "AddKegOnTap",
					() => AddKegOnTap(x.Item1.TapId, x.Item1.ProductId, x.Item1.MarkCode, x.Item1.DateTime, x.Item1.Expiration, x.Item1.Volume)),
				jsonUnknownTypes: null));

			// Returns a Guid like AddKegOnTap, but also forwards BaseDocumentId, the identifier of
			// the document to recreate from. The request must be non-null because its fields are
			// read directly.
			subscriptions.Add(registrar.RegisterExternalOperation<RecreateDraughtBeerDocumentRequest, OperationResultDto<Guid>>(
				"AlcoholMarkingPlugin", "RecreateDraughtBeerDocument",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "RecreateDraughtBeerDocument",
					() => RecreateDraughtBeerDocument(x.Item1.ProductId, x.Item1.MarkCode, x.Item1.ConnectionDateTime, x.Item1.ExpirationDateTime, x.Item1.BaseDocumentId, x.Item1.Volume)),
				jsonUnknownTypes: null));

			// Forwards the commodity mark, creation time and draught beer document id; nothing is
			// returned beyond the plain OperationResultDto.
			subscriptions.Add(registrar.RegisterExternalOperation<CreateDraughtBeerWithdrawalDocumentRequest, OperationResultDto>(
				"AlcoholMarkingPlugin", "CreateDraughtBeerWithdrawalDocument",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "CreateDraughtBeerWithdrawalDocument",
					() => { CreateDraughtBeerWithdrawalDocument(x.Item1.CommodityMark, x.Item1.CreationDateTime, x.Item1.DraughtBeerDocumentId); }),
				jsonUnknownTypes: null));

			// Takes the keg's Guid as the whole payload, the same shape as RemoveTap.
			subscriptions.Add(registrar.RegisterExternalOperation<Guid, OperationResultDto>(
				"AlcoholMarkingPlugin", "RemoveKegFromTap",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "RemoveKegFromTap", () => { RemoveKegFromTap(x.Item1); }),
				jsonUnknownTypes: null));

			// ============================================================
			// Tap queries
			// ============================================================

			subscriptions.Add(registrar.RegisterExternalOperation<byte[], OperationResultDto<List<TapKegDto>>>(
				"AlcoholMarkingPlugin", "GetAllKegTaps",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "GetAllKegTaps",
					() => GetAllKegTaps().Select(ToDto).ToList()),
				jsonUnknownTypes: null));

			// Type arguments are not written here, so the compiler resolves this call either by
			// inference from the lambda or to a non-generic overload. It uses ExecuteGuarded, not
			// TryExecuteGuarded, and returns GetAllKegTapsJson's value without any ToDto mapping.
			subscriptions.Add(registrar.RegisterExternalOperation(
				"AlcoholMarkingPlugin", "GetAllKegTapsJson",
				x => ExternalOperationResultHelpers.ExecuteGuarded(x, "GetAllKegTapsJson", () => GetAllKegTapsJson())));

			// GetTapById's result is passed through the ToDto overload that matches its type, so
			// the caller gets a TapKegDto, not the domain object.
			subscriptions.Add(registrar.RegisterExternalOperation<Guid, OperationResultDto<TapKegDto>>(
				"AlcoholMarkingPlugin", "GetTapById",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "GetTapById", () => ToDto(GetTapById(x.Item1))),
				jsonUnknownTypes: null));

			// ============================================================
			// Amounts
			// ============================================================

			subscriptions.Add(registrar.RegisterExternalOperation<decimal, OperationResultDto>(
				"AlcoholMarkingPlugin", "AddAmount",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "AddAmount", () => { AddAmount(x.Item1); }),
				jsonUnknownTypes: null));

			// The Guid selects the amount to remove, whereas AddAmount above takes only the
			// decimal value.
			subscriptions.Add(registrar.RegisterExternalOperation<Guid, OperationResultDto>(
				"AlcoholMarkingPlugin", "RemoveAmount",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "RemoveAmount", () => { RemoveAmount(x.Item1); }),
				jsonUnknownTypes: null));

			// The byte[] payload is never read; it is a placeholder input type for a query with no
			// parameters, a pattern repeated by every byte[] registration below.
			subscriptions.Add(registrar.RegisterExternalOperation<byte[], OperationResultDto<List<AmountDto>>>(
				"AlcoholMarkingPlugin", "GetAllAmounts",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "GetAllAmounts",
					() => GetAllAmounts().Select(ToDto).ToList()),
				jsonUnknownTypes: null));

			// ============================================================
			// Documents queries
			// ============================================================

			subscriptions.Add(registrar.RegisterExternalOperation<byte[], OperationResultDto<List<ChestnyZnakDocumentInfoDto>>>(
				"AlcoholMarkingPlugin", "GetAllDocuments",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "GetAllDocuments",
					() => GetAllDocuments().Select(ToDto).ToList()),
				jsonUnknownTypes: null));

			// One of the few handlers that tolerates a null payload, by falling back to an empty
			// list of marks.
			subscriptions.Add(registrar.RegisterExternalOperation<GetDocumentsByCommodityMarkRequest, OperationResultDto<GetDocumentsByCommodityMarkResponse>>(
				"AlcoholMarkingPlugin", "GetDocumentsByCommodityMark",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "GetDocumentsByCommodityMark",
					() =>
					{
						// A null request or a null CommodityMarks both become an empty array. For
						// example, a request with CommodityMarks null reaches
						// GetDocumentsByCommodityMark with zero marks instead of throwing.
						var commodityMarks = x.Item1?.CommodityMarks ?? Array.Empty<string>();
						// ToList materialises the mapping here, inside the guarded delegate, so
						// any exception thrown while enumerating or mapping is raised under the
						// wrapper rather than later during serialisation.
						var docs = GetDocumentsByCommodityMark(commodityMarks).Select(ToDto).ToList();
						// The list is wrapped in a response object instead of being returned bare,
						// so the result type is
						// OperationResultDto<GetDocumentsByCommodityMarkResponse>.
						return new GetDocumentsByCommodityMarkResponse { Documents = docs };
					}),
				jsonUnknownTypes: null));

			// Same query shape as GetAllDocuments: the byte[] input is ignored and each product is
			// mapped with ToDto, then collected with ToList.
			subscriptions.Add(registrar.RegisterExternalOperation<byte[], OperationResultDto<List<KegAlcoholProductDto>>>(
				"AlcoholMarkingPlugin", "GetAllKegAlcoholProducts",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "GetAllKegAlcoholProducts",
					() => GetAllKegAlcoholProducts().Select(ToDto).ToList()),
				jsonUnknownTypes: null));

			// ============================================================
			// Keg product mapping
			// ============================================================

			subscriptions.Add(registrar.RegisterExternalOperation<UpdateKegAlcoholProductsRequest, OperationResultDto>(
				"AlcoholMarkingPlugin", "UpdateKegAlcoholProducts",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "UpdateKegAlcoholProducts", () => { UpdateKegAlcoholProducts(x.Item1); }),
				jsonUnknownTypes: null));

			// ============================================================
			// MenuItemProductInfos queries
			// ============================================================

			subscriptions.Add(registrar.RegisterExternalOperation<byte[], OperationResultDto<List<MenuItemProductInfoDto>>>(
				"AlcoholMarkingPlugin", "GetKegMenuItemProductInfos",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "GetKegMenuItemProductInfos",
					() => GetKegMenuItemProductInfos().Select(ToDto).ToList()),
				jsonUnknownTypes: null));

			// Mirrors GetKegMenuItemProductInfos with a different source method; both return the
			// same MenuItemProductInfoDto list type.
			subscriptions.Add(registrar.RegisterExternalOperation<byte[], OperationResultDto<List<MenuItemProductInfoDto>>>(
				"AlcoholMarkingPlugin", "GetPackedBeerAlcoholMenuItemProductInfos",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "GetPackedBeerAlcoholMenuItemProductInfos",
					() => GetPackedBeerAlcoholMenuItemProductInfos().Select(ToDto).ToList()),
				jsonUnknownTypes: null));

			// ============================================================
			// MenuItemProductInfos mutations
			// ============================================================

			subscriptions.Add(registrar.RegisterExternalOperation<List<MenuItemProductInfoDto>, OperationResultDto>(
				"AlcoholMarkingPlugin", "UpdateMenuItemProductInfos",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "UpdateMenuItemProductInfos", () => { UpdateMenuItemProductInfos(x.Item1); }),
				jsonUnknownTypes: null));

			// The whole array is passed on unchanged; a null array is forwarded as null because
			// nothing here replaces it.
			subscriptions.Add(registrar.RegisterExternalOperation<MenuItemProductInfoIsUseUpdateDto[], OperationResultDto>(
				"AlcoholMarkingPlugin", "UpdateMenuItemProductInfosIsUse",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "UpdateMenuItemProductInfosIsUse", () => { UpdateMenuItemProductInfosIsUse(x.Item1); }),
				jsonUnknownTypes: null));

			// Only ProductId and Expiration are forwarded; the request itself must be non-null.
			subscriptions.Add(registrar.RegisterExternalOperation<ChangeMenuItemProductInfoExpirationRequest, OperationResultDto>(
				"AlcoholMarkingPlugin", "ChangeMenuItemProductInfoExpiration",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "ChangeMenuItemProductInfoExpiration",
					() => { ChangeMenuItemProductInfoExpiration(x.Item1.ProductId, x.Item1.Expiration); }),
				jsonUnknownTypes: null));

			// Takes no real input; the byte[] payload is ignored and the call returns nothing, so
			// the plain OperationResultDto carries only success or failure.
			subscriptions.Add(registrar.RegisterExternalOperation<byte[], OperationResultDto>(
				"AlcoholMarkingPlugin", "ClearTapsVolumesAndProducts",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "ClearTapsVolumesAndProducts", () => { ClearTapsVolumesAndProducts(); }),
				jsonUnknownTypes: null));

			// ============================================================
			// Config
			// ============================================================

			subscriptions.Add(registrar.RegisterExternalOperation<byte[], OperationResultDto<Config>>(
				"AlcoholMarkingPlugin", "GetConfig",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "GetConfig", () => GetConfig()),
				jsonUnknownTypes: null));

			// The request must be non-null, and so must its Terminal, because both are
			// dereferenced before SaveConfig is called.
			subscriptions.Add(registrar.RegisterExternalOperation<SaveConfigRequest, OperationResultDto>(
				"AlcoholMarkingPlugin", "SaveConfig",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "SaveConfig", () =>
				{
					// The terminal's Id and IsMain are packed into a value tuple in that order,
					// matching SaveConfig's tuple parameter. CheckConfigState is passed as a
					// separate third argument.
					SaveConfig(x.Item1.Config, (x.Item1.Terminal.Id, x.Item1.Terminal.IsMain), x.Item1.CheckConfigState);
				}),
				jsonUnknownTypes: null));

			// Like GetAllKegTapsJson, this uses ExecuteGuarded with no written type arguments and
			// returns the method's value as it is.
			subscriptions.Add(registrar.RegisterExternalOperation(
				"AlcoholMarkingPlugin", "GetMarkingUsageFlagsJson",
				x => ExternalOperationResultHelpers.ExecuteGuarded(x, "GetMarkingUsageFlagsJson", () => GetMarkingUsageFlagsJson())));

			// ============================================================
			// OpenForBottling
			// ============================================================

			subscriptions.Add(registrar.RegisterExternalOperation<byte[], OperationResultDto<List<OpenForBottlingDto>>>(
				"AlcoholMarkingPlugin", "GetAllOpenForBottlingEntities",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "GetAllOpenForBottlingEntities",
					() => GetAllOpenForBottlingEntities().Select(ToDto).ToList()),
				jsonUnknownTypes: null));

			// ============================================================
			// Alcohol strong
			// ============================================================

			subscriptions.Add(registrar.RegisterExternalOperation<GetExciseStampOpenedDateRequest, OperationResultDto<DateTime?>>(
				"AlcoholMarkingPlugin", "GetExciseStampOpenedDate",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "GetExciseStampOpenedDate",
					() => GetExciseStampOpenedDate(x.Item1.ProductId, x.Item1.ExciseStamp, x.Item1.IsCocktailsVolume)),
				jsonUnknownTypes: null));

			// The payload is made null-tolerant before the stamps are passed on, unlike most
			// handlers here.
			subscriptions.Add(registrar.RegisterExternalOperation<BlockStrongAlcoholVolumesRequest, OperationResultDto>(
				"AlcoholMarkingPlugin", "BlockStrongAlcoholClosedOrderVolumes",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "BlockStrongAlcoholClosedOrderVolumes", () =>
				{
					// A null payload is replaced by a freshly constructed request, so
					// ExciseStampVolumes and LastOperationDate take that type's default values.
					var request = x.Item1 ?? new BlockStrongAlcoholVolumesRequest();

					// Nulls are dropped at both levels. A null list becomes empty, and null
					// entries are skipped. For example, entries [{A, 0.5}, null, {B, 0.7}] become
					// [(A, 0.5), (B, 0.7)], and a null request yields an empty list.
					var stamps = (request.ExciseStampVolumes ?? Array.Empty<ExciseStampVolumeDto>())
						.Where(v => v != null)
						.Select(v => (v.ExciseStamp, v.Volume))
						.ToList();

					// The tuple list is passed together with the request's LastOperationDate,
					// which is the request type's default when the payload was null.
					BlockStrongAlcoholClosedOrderVolumes(stamps, request.LastOperationDate);
				}),
				jsonUnknownTypes: null));

			// The input type and the null handling are the same as for
			// BlockStrongAlcoholClosedOrderVolumes; only the target method differs.
			subscriptions.Add(registrar.RegisterExternalOperation<BlockStrongAlcoholVolumesRequest, OperationResultDto>(
				"AlcoholMarkingPlugin", "BlockStrongAlcoholCocktailVolumes",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "BlockStrongAlcoholCocktailVolumes", () =>
				{
					// A null payload becomes a new request, as for closed order volumes.
					var request = x.Item1 ?? new BlockStrongAlcoholVolumesRequest();
					// Drops a null list and null entries and projects each entry to an
					// (ExciseStamp, Volume) tuple, exactly as for closed order volumes.
					var stamps = (request.ExciseStampVolumes ?? Array.Empty<ExciseStampVolumeDto>())
						.Where(v => v != null)
						.Select(v => (v.ExciseStamp, v.Volume))
						.ToList();
					// Receives the filtered stamps and LastOperationDate; a request with no stamps
					// still reaches this call with an empty list.
					BlockStrongAlcoholCocktailVolumes(stamps, request.LastOperationDate);
				}),
				jsonUnknownTypes: null));

			// Returns the bool from IsEnoughVolume. The IsCocktailsVolume flag is forwarded so the
			// same check serves both cocktail and non-cocktail volumes.
			subscriptions.Add(registrar.RegisterExternalOperation<IsEnoughVolumeRequest, OperationResultDto<bool>>(
				"AlcoholMarkingPlugin", "IsEnoughVolume",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "IsEnoughVolume",
					() => IsEnoughVolume(x.Item1.ProductId, x.Item1.ExciseStamp, x.Item1.Volume, x.Item1.IsCocktailsVolume)),
				jsonUnknownTypes: null));

			// The whole request object is forwarded, not unpacked field by field.
			subscriptions.Add(registrar.RegisterExternalOperation<AddOpenForBottlingRequest, OperationResultDto>(
				"AlcoholMarkingPlugin", "AddOpenForBottling",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "AddOpenForBottling", () => { AddOpenForBottling(x.Item1); }),
				jsonUnknownTypes: null));

			// Another parameterless list query; ToList runs the mapping inside the guarded
			// delegate.
			subscriptions.Add(registrar.RegisterExternalOperation<byte[], OperationResultDto<List<MenuItemProductInfoDto>>>(
				"AlcoholMarkingPlugin", "GetStrongAlcoholMenuItemProductInfos",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "GetStrongAlcoholMenuItemProductInfos",
					() => GetStrongAlcoholMenuItemProductInfos().Select(ToDto).ToList()),
				jsonUnknownTypes: null));

			// Forwards only the stamp and the new volume; the product is left as it is.
			subscriptions.Add(registrar.RegisterExternalOperation<ChangeExciseStampVolumeRequest, OperationResultDto>(
				"AlcoholMarkingPlugin", "ChangeExciseStampVolume",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "ChangeExciseStampVolume",
					() => { ChangeExciseStampVolume(x.Item1.ExciseStamp, x.Item1.Volume); }),
				jsonUnknownTypes: null));

			// The product variant of ChangeExciseStampVolume: ProductId and ProductName travel
			// with the stamp and volume.
			subscriptions.Add(registrar.RegisterExternalOperation<ChangeExciseStampVolumeAndProductRequest, OperationResultDto>(
				"AlcoholMarkingPlugin", "ChangeExciseStampVolumeAndProduct",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "ChangeExciseStampVolumeAndProduct",
					() => { ChangeExciseStampVolumeAndProduct(x.Item1.ProductId, x.Item1.ProductName, x.Item1.ExciseStamp, x.Item1.Volume); }),
				jsonUnknownTypes: null));

			// The array of document ids goes through unchanged; no empty or null check is made
			// here.
			subscriptions.Add(registrar.RegisterExternalOperation<Guid[], OperationResultDto>(
				"AlcoholMarkingPlugin", "SendSelectedDocuments",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "SendSelectedDocuments", () => { SendSelectedDocuments(x.Item1); }),
				jsonUnknownTypes: null));

			// Takes a single document id, unlike SendSelectedDocuments, which takes an array.
			subscriptions.Add(registrar.RegisterExternalOperation<Guid, OperationResultDto>(
				"AlcoholMarkingPlugin", "DeleteSelectedDocument",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "DeleteSelectedDocument", () => { DeleteSelectedDocument(x.Item1); }),
				jsonUnknownTypes: null));

			// ============================================================
			// Chestny Znak common mode operations
			// ============================================================

			subscriptions.Add(registrar.RegisterExternalOperation<DocumentType, OperationResultDto<string>>(
				"AlcoholMarkingPlugin", "GetCommonError",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "GetCommonError", () => GetCommonError(x.Item1))));

			// This registration and several below omit jsonUnknownTypes, so the registrar uses
			// whatever it applies when that argument is not given.
			subscriptions.Add(registrar.RegisterExternalOperation<byte[], OperationResultDto<List<MenuItemProductInfoDto>>>(
				"AlcoholMarkingPlugin", "GetCocktailLiquorMenuItemProductInfos",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "GetCocktailLiquorMenuItemProductInfos",
					() => GetCocktailLiquorMenuItemProductInfos().Select(ToDto).ToList())));


			// Eight request fields are forwarded in the order CreateCommonMarkSale declares them.
			// The request must be non-null.
			subscriptions.Add(registrar.RegisterExternalOperation<CreateCommonMarkSaleRequest, OperationResultDto>(
				"AlcoholMarkingPlugin", "CreateCommonMarkSale",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "CreateCommonMarkSale", 
					() => { CreateCommonMarkSale(x.Item1.Gtin, x.Item1.ProductId, x.Item1.Amount, 
					                                                 x.Item1.SaleDateTime, 
					                                                 x.Item1.OrderId, 
					                                                 x.Item1.ChequNumber, 
					                                                 x.Item1.CafeSessionNumber, 
					                                                 x.Item1.ProductGroup); }),
				jsonUnknownTypes: null));

			// The delegate returns CreateOsuDocuments' own result, and it goes to
			// TryExecuteGuardedResult rather than TryExecuteGuarded. That is the variant used when
			// the called method itself produces the operation result.
			subscriptions.Add(registrar.RegisterExternalOperation<byte[], OperationResultDto>(
				"AlcoholMarkingPlugin", "CreateOsuDocuments",
				x => ExternalOperationResultHelpers.TryExecuteGuardedResult(x, "CreateOsuDocuments", () => CreateOsuDocuments())));

			// The list of OSU documents goes straight to CheckOsuDocumentsState, whose result is
			// handed to TryExecuteGuardedResult like CreateOsuDocuments.
			subscriptions.Add(registrar.RegisterExternalOperation<List<ChestnyZnakOsuDocumentDto>, OperationResultDto>(
				"AlcoholMarkingPlugin", "CheckOsuDocumentsState",
				x => ExternalOperationResultHelpers.TryExecuteGuardedResult(x, "CheckOsuDocumentsState", () => CheckOsuDocumentsState(x.Item1))));

			// OSU documents are mapped with ToDto back into the same ChestnyZnakOsuDocumentDto
			// type that CheckOsuDocumentsState accepts.
			subscriptions.Add(registrar.RegisterExternalOperation<byte[], OperationResultDto<List<ChestnyZnakOsuDocumentDto>>>(
				"AlcoholMarkingPlugin", "GetAllOsuDocuments",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "GetAllOsuDocuments",
					() => GetAllOsuDocuments().Select(ToDto).ToList())));

			// The sales are returned as CommonMarkSaleDto objects, mapped one by one through
			// ToDto.
			subscriptions.Add(registrar.RegisterExternalOperation<byte[], OperationResultDto<List<CommonMarkSaleDto>>>(
				"AlcoholMarkingPlugin", "GetCommonMarkSales",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "GetCommonMarkSales",
					() => GetCommonMarkSales().Select(ToDto).ToList())));

			// Withdrawal documents go through the matching ToDto overload into
			// ChestnyZnakWithdrawalDocumentDto.
			subscriptions.Add(registrar.RegisterExternalOperation<byte[], OperationResultDto<List<ChestnyZnakWithdrawalDocumentDto>>>(
				"AlcoholMarkingPlugin", "GetAllWithdrawalDocuments",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "GetAllWithdrawalDocuments",
					() => GetAllWithdrawalDocuments().Select(ToDto).ToList())));

			// Forwards five identifying fields, not the sale's date or cheque number, to find the
			// sale to remove.
			subscriptions.Add(registrar.RegisterExternalOperation<RemoveCommonMarkSaleRequest, OperationResultDto>(
				"AlcoholMarkingPlugin", "RemoveCommonMarkSale",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "RemoveCommonMarkSale",
					() => { RemoveCommonMarkSale(x.Item1.Gtin, x.Item1.ProductId, x.Item1.Amount, x.Item1.OrderId, x.Item1.CafeSessionNumber); }),
				jsonUnknownTypes: null));

			// Returns every menu item product info, with no filtering by category as in the keg,
			// packed beer and strong alcohol queries above.
			subscriptions.Add(registrar.RegisterExternalOperation<byte[], OperationResultDto<List<MenuItemProductInfoDto>>>(
				"AlcoholMarkingPlugin", "GetAllMenuItemProductInfos",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "GetAllMenuItemProductInfos",
					() => GetAllMenuItemProductInfos().Select(ToDto).ToList())));

			// The JSON variant of GetAllMenuItemProductInfos, run through ExecuteGuarded without
			// DTO mapping.
			subscriptions.Add(registrar.RegisterExternalOperation(
				"AlcoholMarkingPlugin", "GetAllMenuItemProductInfosJson",
				x => ExternalOperationResultHelpers.ExecuteGuarded(x, "GetAllMenuItemProductInfosJson", () => GetAllMenuItemProductInfosJson())));

			// Returns LoadNomenclature's int as the operation's result value.
			subscriptions.Add(registrar.RegisterExternalOperation<byte[], OperationResultDto<int>>(
				"AlcoholMarkingPlugin", "LoadNomenclature",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "LoadNomenclature", () => LoadNomenclature())));

			// Forwards the creation time, reason, product group and mark codes from a request that
			// must be non-null.
			subscriptions.Add(registrar.RegisterExternalOperation<CreateWithdrawalDocumentRequest, OperationResultDto>(
				"AlcoholMarkingPlugin", "CreateWithdrawalDocument",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "CreateWithdrawalDocument",
					() => { CreateWithdrawalDocument(x.Item1.CreationDateTime, x.Item1.WithdrawalReason, x.Item1.ProductGroup, x.Item1.MarkCodes); })));

			// The Guid is the order id; the matching sale data is mapped with ToDto into a list.
			subscriptions.Add(registrar.RegisterExternalOperation<Guid, OperationResultDto<List<OrderSaleDataDto>>>(
				"AlcoholMarkingPlugin", "GetOrderSaleData",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "GetOrderSaleData",
					() => GetOrderSaleData(x.Item1).Select(ToDto).ToList())));

			// The unfiltered counterpart of GetOrderSaleData, with the byte[] payload ignored.
			subscriptions.Add(registrar.RegisterExternalOperation<byte[], OperationResultDto<List<OrderSaleDataDto>>>(
				"AlcoholMarkingPlugin", "GetAllOrderSaleData",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "GetAllOrderSaleData",
					() => GetAllOrderSaleData().Select(ToDto).ToList())));

			// The list of DTOs is passed straight to AddOrderSaleData without being converted
			// here.
			subscriptions.Add(registrar.RegisterExternalOperation<List<OrderSaleDataDto>, OperationResultDto>(
				"AlcoholMarkingPlugin", "AddOrderSaleData",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "AddOrderSaleData", () => { AddOrderSaleData(x.Item1); }),
				jsonUnknownTypes: null));

			// The array of ids is passed on unchanged.
			subscriptions.Add(registrar.RegisterExternalOperation<Guid[], OperationResultDto>(
				"AlcoholMarkingPlugin", "RemoveOrderSaleData",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "RemoveOrderSaleData", () => { RemoveOrderSaleData(x.Item1); }),
				jsonUnknownTypes: null));

			// Takes the same Guid[] input shape as RemoveOrderSaleData but marks the records
			// instead of removing them.
			subscriptions.Add(registrar.RegisterExternalOperation<Guid[], OperationResultDto>(
				"AlcoholMarkingPlugin", "SetSentToServerData",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "SetSentToServerData", () => { SetSentToServerData(x.Item1); }),
				jsonUnknownTypes: null));

			// The update DTOs are forwarded as an array without being projected, unlike
			// UpdateLocalReturnVolumes below.
			subscriptions.Add(registrar.RegisterExternalOperation<OrderSaleDataUpdateDto[], OperationResultDto>(
				"AlcoholMarkingPlugin", "UpdateOrderSaleData",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "UpdateOrderSaleData", () => { UpdateOrderSaleData(x.Item1); }),
				jsonUnknownTypes: null));

			// The same request type serves both this operation and
			// UpdateExciseStampsAvailabilityInFront; only the target method differs.
			subscriptions.Add(registrar.RegisterExternalOperation<UpdateExciseStampsAvailabilityRequest, OperationResultDto>(
				"AlcoholMarkingPlugin", "UpdateExciseStampsAvailabilityInUtm",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "UpdateExciseStampsAvailabilityInUtm",
					() => { UpdateExciseStampsAvailabilityInUtm(x.Item1); }),
				jsonUnknownTypes: null));

			// Forwards the same request type as the UTM variant above to a different target
			// method.
			subscriptions.Add(registrar.RegisterExternalOperation<UpdateExciseStampsAvailabilityRequest, OperationResultDto>(
				"AlcoholMarkingPlugin", "UpdateExciseStampsAvailabilityInFront",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "UpdateExciseStampsAvailabilityInFront",
					() => { UpdateExciseStampsAvailabilityInFront(x.Item1); }),
				jsonUnknownTypes: null));

			// The whole request object is passed on.
			subscriptions.Add(registrar.RegisterExternalOperation<UpdateExciseStampsIsSentToServerRequest, OperationResultDto>(
				"AlcoholMarkingPlugin", "UpdateExciseStampsIsSentToServer",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "UpdateExciseStampsIsSentToServer",
					() => { UpdateExciseStampsIsSentToServer(x.Item1); }),
				jsonUnknownTypes: null));

			// The array of document ids is forwarded unchanged.
			subscriptions.Add(registrar.RegisterExternalOperation<Guid[], OperationResultDto>(
				"AlcoholMarkingPlugin", "CheckForEgaisSelectedDraughtBeerDocuments",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "CheckForEgaisSelectedDraughtBeerDocuments",
					() => { CheckForEgaisSelectedDraughtBeerDocuments(x.Item1); }),
				jsonUnknownTypes: null));

			// ============================================================
			// Packed beer mark sales
			// ============================================================

			subscriptions.Add(registrar.RegisterExternalOperation<byte[], OperationResultDto<List<PackedBeerMarkSaleDto>>>(
				"AlcoholMarkingPlugin", "GetAllPackedBeerMarkSales",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "GetAllPackedBeerMarkSales",
					() => GetAllPackedBeerMarkSales().Select(ToDto).ToList()),
				jsonUnknownTypes: null));

			// Same output type as GetAllPackedBeerMarkSales, but the source method selects the
			// sales for EGAIS.
			subscriptions.Add(registrar.RegisterExternalOperation<byte[], OperationResultDto<List<PackedBeerMarkSaleDto>>>(
				"AlcoholMarkingPlugin", "GetPackedBeerMarkSalesSendToEgais",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "GetPackedBeerMarkSalesSendToEgais",
					() => GetPackedBeerMarkSalesSendToEgais().Select(ToDto).ToList())));

			// The request's fields are unpacked inside the delegate, so a null payload throws
			// there.
			subscriptions.Add(registrar.RegisterExternalOperation<CreatePackedBeerMarkSalesRequest, OperationResultDto>(
				"AlcoholMarkingPlugin", "CreatePackedBeerMarkSales",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "CreatePackedBeerMarkSales",
					() =>
					{
						// Amount is passed last, after the order and session identifiers, matching
						// CreatePackedBeerMarkSales' parameter order.
						CreatePackedBeerMarkSales(x.Item1.ProductId, x.Item1.SaleDateTime, x.Item1.OrderId, x.Item1.CafeSessionNumber, x.Item1.Amount);
					}),
				jsonUnknownTypes: null));

			// The Guid is the order id whose packed beer marks are removed.
			subscriptions.Add(registrar.RegisterExternalOperation<Guid, OperationResultDto>(
				"AlcoholMarkingPlugin", "RemovePackedBeerMarksByOrderId",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "RemovePackedBeerMarksByOrderId",
					() => { RemovePackedBeerMarksByOrderId(x.Item1); }),
				jsonUnknownTypes: null));

			// The array of ids goes to CreatePackedBeerEgaisWriteOffActs unchanged.
			subscriptions.Add(registrar.RegisterExternalOperation<Guid[], OperationResultDto>(
				"AlcoholMarkingPlugin", "CreatePackedBeerEgaisWriteOffActs",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "CreatePackedBeerEgaisWriteOffActs",
					() => { CreatePackedBeerEgaisWriteOffActs(x.Item1); }),
				jsonUnknownTypes: null));

			// ============================================================
			// Local return volume
			// ============================================================

			subscriptions.Add(registrar.RegisterExternalOperation<byte[], OperationResultDto<List<LocalReturnVolumeDto>>>(
				"AlcoholMarkingPlugin", "GetLocalReturnVolume",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "GetLocalReturnVolume",
					() => GetLocalReturnVolume().Select(ToDto).ToList()),
				jsonUnknownTypes: null));

			// The list is forwarded as given; the local return volume DTOs are not converted here.
			subscriptions.Add(registrar.RegisterExternalOperation<List<LocalReturnVolumeDto>, OperationResultDto>(
				"AlcoholMarkingPlugin", "AddLocalReturnVolumes",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "AddLocalReturnVolumes", () => { AddLocalReturnVolumes(x.Item1); }),
				jsonUnknownTypes: null));

			// The DTO array is reduced to (ProductId, Volume) tuples before the call.
			subscriptions.Add(registrar.RegisterExternalOperation<LocalReturnVolumeUpdateDto[], OperationResultDto>(
				"AlcoholMarkingPlugin", "UpdateLocalReturnVolumes",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "UpdateLocalReturnVolumes",
					() =>
					{
						// A null array becomes an empty one. For example, [{P1, 2.0}, {P2, 0.5}]
						// becomes [(P1, 2.0), (P2, 0.5)], and null becomes an empty tuple array.
						var updates = (x.Item1 ?? Array.Empty<LocalReturnVolumeUpdateDto>())
							.Select(u => (u.ProductId, u.Volume))
							.ToArray();
						// Receives the tuple array, which is never null after the step above.
						UpdateLocalReturnVolumes(updates);
					}),
				jsonUnknownTypes: null));

			// The ids are forwarded unchanged.
			subscriptions.Add(registrar.RegisterExternalOperation<Guid[], OperationResultDto>(
				"AlcoholMarkingPlugin", "DeleteLocalReturnVolumes",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "DeleteLocalReturnVolumes", () => { DeleteLocalReturnVolumes(x.Item1); }),
				jsonUnknownTypes: null));

			// Returns the current lock mapped by ToDto; the byte[] payload is ignored.
			subscriptions.Add(registrar.RegisterExternalOperation<byte[], OperationResultDto<InventarisationDraftLockDto>>(
				"AlcoholMarkingPlugin", "GetInventarisationDraftLock",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "GetInventarisationDraftLock", () => ToDto(GetInventarisationDraftLock())),
				jsonUnknownTypes: null));

			// Returns the acquire status as it is. The request supplies the terminal id and the
			// user name that identify the caller.
			subscriptions.Add(registrar.RegisterExternalOperation<TryAcquireInventarisationDraftLockRequest, OperationResultDto<InventarisationDraftLockAcquireStatus>>(
				"AlcoholMarkingPlugin", "TryAcquireInventarisationDraftLock",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "TryAcquireInventarisationDraftLock",
					() => TryAcquireInventarisationDraftLock(x.Item1.TerminalId, x.Item1.UserName)),
				jsonUnknownTypes: null));

			// Adds ExpectedOwnerTerminalId to the acquire arguments, so the force takeover can be
			// tied to the owner the caller expects.
			subscriptions.Add(registrar.RegisterExternalOperation<ForceTakeOverInventarisationDraftLockRequest, OperationResultDto<InventarisationDraftLockAcquireStatus>>(
				"AlcoholMarkingPlugin", "ForceTakeOverInventarisationDraftLock",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "ForceTakeOverInventarisationDraftLock",
					() => ForceTakeOverInventarisationDraftLock(x.Item1.TerminalId, x.Item1.UserName, x.Item1.ExpectedOwnerTerminalId)),
				jsonUnknownTypes: null));

			// Returns a bool. HasUserActivity is passed along with the terminal id.
			subscriptions.Add(registrar.RegisterExternalOperation<RenewInventarisationDraftLockRequest, OperationResultDto<bool>>(
				"AlcoholMarkingPlugin", "RenewInventarisationDraftLock",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "RenewInventarisationDraftLock",
					() => RenewInventarisationDraftLock(x.Item1.TerminalId, x.Item1.HasUserActivity)),
				jsonUnknownTypes: null));

			// The Guid is the terminal id checked against the lock owner before release.
			subscriptions.Add(registrar.RegisterExternalOperation<Guid, OperationResultDto>(
				"AlcoholMarkingPlugin", "ReleaseInventarisationDraftLockIfOwnedBy",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "ReleaseInventarisationDraftLockIfOwnedBy", () => { ReleaseInventarisationDraftLockIfOwnedBy(x.Item1); }),
				jsonUnknownTypes: null));

			// Draft products are mapped through ToDto into a list.
			subscriptions.Add(registrar.RegisterExternalOperation<byte[], OperationResultDto<List<InventarisationDraftProductDto>>>(
				"AlcoholMarkingPlugin", "GetInventarisationDraftProducts",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "GetInventarisationDraftProducts",
					() => GetInventarisationDraftProducts().Select(ToDto).ToList()),
				jsonUnknownTypes: null));

			// Draft bottles are mapped the same way as draft products, through their own ToDto
			// overload.
			subscriptions.Add(registrar.RegisterExternalOperation<byte[], OperationResultDto<List<InventarisationDraftBottleDto>>>(
				"AlcoholMarkingPlugin", "GetInventarisationDraftBottles",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "GetInventarisationDraftBottles",
					() => GetInventarisationDraftBottles().Select(ToDto).ToList()),
				jsonUnknownTypes: null));

			// Passes the terminal id with the full products and bottles collections and returns
			// the method's bool.
			subscriptions.Add(registrar.RegisterExternalOperation<ReplaceInventarisationDraftRequest, OperationResultDto<bool>>(
				"AlcoholMarkingPlugin", "ReplaceInventarisationDraft",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "ReplaceInventarisationDraft",
					() => ReplaceInventarisationDraft(x.Item1.TerminalId, x.Item1.Products, x.Item1.Bottles)),
				jsonUnknownTypes: null));

			// The Guid is the terminal id; the bool result is returned unchanged.
			subscriptions.Add(registrar.RegisterExternalOperation<Guid, OperationResultDto<bool>>(
				"AlcoholMarkingPlugin", "ClearInventarisationDraft",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "ClearInventarisationDraft",
					() => ClearInventarisationDraft(x.Item1)),
				jsonUnknownTypes: null));

			// Identifies the draft product by terminal id and product id and returns the method's
			// bool.
			subscriptions.Add(registrar.RegisterExternalOperation<RemoveInventarisationDraftProductRequest, OperationResultDto<bool>>(
				"AlcoholMarkingPlugin", "RemoveInventarisationDraftProduct",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "RemoveInventarisationDraftProduct",
					() => RemoveInventarisationDraftProduct(x.Item1.TerminalId, x.Item1.ProductId)),
				jsonUnknownTypes: null));

			// Follows the same null-tolerant stamp handling as the strong alcohol blocking
			// operations, plus a product id.
			subscriptions.Add(registrar.RegisterExternalOperation<BlockInventarisedVolumesAndRemoveDraftProductRequest, OperationResultDto>(
				"AlcoholMarkingPlugin", "BlockInventarisedVolumesAndRemoveDraftProduct",
				x => ExternalOperationResultHelpers.TryExecuteGuarded(x, "BlockInventarisedVolumesAndRemoveDraftProduct", () =>
				{
					// A null payload becomes a new request, so ProductId and LastOperationDate
					// take that type's defaults.
					var request = x.Item1 ?? new BlockInventarisedVolumesAndRemoveDraftProductRequest();
					// A null list becomes empty and null entries are skipped, with each remaining
					// entry turned into an (ExciseStamp, Volume) tuple.
					var stamps = (request.ExciseStampVolumes ?? Array.Empty<ExciseStampVolumeDto>())
						.Where(v => v != null)
						.Select(v => (v.ExciseStamp, v.Volume))
						.ToList();

					// Receives the product id, the filtered stamps and the last operation date in
					// that order.
					BlockInventarisedVolumesAndRemoveDraftProduct(
						request.ProductId,
						stamps,
						request.LastOperationDate);
				}),
				jsonUnknownTypes: null));

			// Assigned only after every registration has been added, so once set, the field holds
			// all the handles created by this constructor.
			this.subscriptions = subscriptions;
		}
	}
}
