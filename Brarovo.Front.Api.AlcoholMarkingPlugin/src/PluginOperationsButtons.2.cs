/*
 * Builds the plugin's settings menu tree on the host's plugin-menu button and popup API, and flips
 * the stored configuration flags behind it. The constructor registers one menu button. Its handler
 * reopens a settings window in a loop and uses an attribute lookup to send the operation chosen
 * there to one of four resolved settings-and-operations objects. The other methods build chooser
 * popups from (Header, Action) lists and call the chosen Action with the same view manager, so
 * menus nest into submenus and end in toggles or setters. The toggles all read the config,
 * confirm, flip, save, report and log, and keep no state of their own beyond the config service.
 */
using System;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.SettingsAndOperations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Extensions;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.PluginSettings;
using System.Collections.Generic;
using System.Reactive.Disposables;
using static Brarovo.Front.Api.Extensions.ViewManagerExtensions;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin
{
  /// <summary>
  /// Keeps only the menu registration handle and resolved services between calls; every menu reads
  /// the config again each time it opens, so labels match the stored values at that moment.
  /// </summary>
  public sealed class PluginOperationsButtons : IDisposable
  {
    /// <summary>
    /// Holds the handle returned by AddButtonToPluginsMenu so that Dispose can release the
    /// registration as a group.
    /// </summary>
    private readonly CompositeDisposable subscriptions;
    /// <summary>
    /// The services here are wrapped in Lazy, so ContainerService is asked for them only at the
    /// first .Value access. The Lazy constructor that takes a factory runs it once, in thread-safe
    /// execution-and-publication mode, and caches the resolved instance for later calls.
    /// </summary>
    private readonly Lazy<ILogAlcoholMarkingPlugin> log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());
    private readonly Lazy<IWindowsShower> windowsShower = new Lazy<IWindowsShower>(() => ContainerService.Instance.Resolve<IWindowsShower>());
    private readonly Lazy<IConfigService> configService = new Lazy<IConfigService>(() => ContainerService.Instance.Resolve<IConfigService>());
    private readonly Lazy<IKegTapAndAmountDbOperations> kegTapAndAmountDbOperations = new Lazy<IKegTapAndAmountDbOperations>(() => ContainerService.Instance.Resolve<IKegTapAndAmountDbOperations>());
    private readonly Lazy<IStrongAlcoholSaleByTimeManager> strongAlcoholSaleByTimeManager = new Lazy<IStrongAlcoholSaleByTimeManager>(() => ContainerService.Instance.Resolve<IStrongAlcoholSaleByTimeManager>());

    // Кастомные настройки и операции.
    private readonly StrongAlcoholSettingsAndOperations strongAlcoholSettingsAndOperations = ContainerService.Instance.Resolve<StrongAlcoholSettingsAndOperations>();
    /// <summary>
    /// Unlike the Lazy services above, these four objects are resolved by field initializers while
    /// the class is being constructed. The same instances serve both the reflective dispatch in
    /// ShowSettingsAndOperations and the method-group references placed directly into the menu
    /// lists below.
    /// </summary>
    private readonly MarkSettingsAndOperations markSettingsAndOperations = ContainerService.Instance.Resolve<MarkSettingsAndOperations>();
    private readonly LightAlcoholSettingsAndOperations lightAlcoholSettingsAndOperations = ContainerService.Instance.Resolve<LightAlcoholSettingsAndOperations>();
    private readonly CommonSettingsAndOperations commonSettingsAndOperations = ContainerService.Instance.Resolve<CommonSettingsAndOperations>();

    /// <summary>
    /// Registers one plugin-menu button labelled with the settings title. The callback receives a
    /// tuple whose first item is the IViewManager used for every popup that this press opens.
    /// </summary>
    public PluginOperationsButtons()
    {
      // The collection is created before the registration call so that the returned handle has a
      // place to go. Field initializers have already run by this point, so the four settings
      // objects exist before any press can happen.
      subscriptions = new CompositeDisposable();
      subscriptions.Add(PluginContext.Operations.AddButtonToPluginsMenu(
        UIResources.AlcoholMarkingPluginSettings,
        x => ShowSettingsAndOperations(x.Item1)
      ));
    }

    /// <summary>
    /// Entry point of the menu button. The window, not this method, decides which operation runs:
    /// it names a function through the view model, and this method finds and calls it, then reopens
    /// the window until the user closes it without a request.
    /// </summary>
    private void ShowSettingsAndOperations(IViewManager viewManager)
    {
      try
      {
        log.Value.Info($"Pressed \"{UIResources.AlcoholMarkingPluginSettings}\".");

        // One view model is reused across every pass of the loop below, so its state carries
        // between reopenings except for what is reset at the end of each pass.
        var viewModel = new PluginSettingsViewModel();

        // The order of this list does not affect dispatch: the target is matched by the declaring
        // type of the method found, not by position. A new operations class has to be added here
        // to be reachable from the window.
        var operationsFuncs = new List<BaseSettingsAndOperations>()
        {
          strongAlcoholSettingsAndOperations,
          markSettingsAndOperations,
          lightAlcoholSettingsAndOperations,
          commonSettingsAndOperations
        };

        // Each pass shows the window, runs the requested function if there is one, then refreshes
        // and shows the window again. Closing without a request, so that
        // FunctionToCallAfterCloseWindow is null, is the normal way out. An unknown function also
        // leaves, through the error branch.
        while (true)
        {
          // FunctionToCallAfterCloseWindow is read right after Show, so the window reports its
          // choice through that property as it closes.
          windowsShower.Value.Show(viewModel);

          if (!viewModel.FunctionToCallAfterCloseWindow.HasValue) return;

          // Searches the runtime types of the four objects for a method whose attribute matches
          // the requested value. The type array is rebuilt on each pass but always holds the same
          // four types.
          var operationsFuncsTypes = operationsFuncs.Select(o => o.GetType()).ToArray();
          var functionMethodInfo = ReflectionHelper.GetMethodByAttribute(operationsFuncsTypes, viewModel.FunctionToCallAfterCloseWindow.Value);

          if (functionMethodInfo != null)
          {
            // Single picks the one instance whose exact runtime type equals the method's
            // DeclaringType; no match or more than one throws InvalidOperationException, which the
            // outer catch reports. The view manager is the only argument, so the target must take
            // a single IViewManager. Exceptions thrown by the target come back wrapped in
            // TargetInvocationException, so ex.Message in the popup is the wrapper's text.
            functionMethodInfo.Invoke(operationsFuncs.Single(o => o.GetType() == functionMethodInfo.DeclaringType), new object[] { viewManager });
          }
          else
          {
            // The same formatted text goes to the log and to the popup. Returning here ends the
            // loop, so the settings window is not shown again after an unknown request.
            log.Value.Error(string.Format(UIResources.OperationNotFoundFormat, viewModel.FunctionToCallAfterCloseWindow));
            viewManager.ShowErrorPopup(string.Format(UIResources.OperationNotFoundFormat, viewModel.FunctionToCallAfterCloseWindow), null);
            return;
          }

          // Clearing the request stops the next pass from running the same function again if the
          // window closes without a new choice. UpdateSettings reloads the config, so values just
          // changed by the function appear in the reopened window.
          viewModel.FunctionToCallAfterCloseWindow = null;
          viewModel.UpdateSettings(configService.Value.GetConfig());
        }
      }
      catch (Exception ex)
      {
        // Any exception in the loop, including one from the invoked operation, ends the loop. It
        // is logged with ExceptionMessages and its message is shown to the user, and the window is
        // not reopened.
        log.Value.Error($"Error while ShowSettingsAndOperations button: {ex.ExceptionMessages()}");
        viewManager.ShowErrorPopup(ex.Message, null);
      }
    }

    /// <summary>
    /// Packed beer menu. The middle header names the action a press would take: with
    /// IsUsePackedBeer true it reads IsNotUsePackedBeer, and with false it reads IsUsePackedBeer.
    /// This builder has no try/catch, so an exception from GetConfig, the popup or a chosen action
    /// that does not handle its own errors goes to its caller.
    /// </summary>
    private void ShowPackedBeerAlcoholOperations(IViewManager viewManager)
    {
      // Read once, only to pick the toggle label; SetIsUsePackedBeer reads the config again itself
      // when pressed.
      var config = configService.Value.GetConfig();

      var packedBeerOperations = new List<(string Header, Action<IViewManager> Action)>()
      {
        (UIResources.Nomenclature, lightAlcoholSettingsAndOperations.SetPackedBeerNomenclatures),
        (config.IsUsePackedBeer ? UIResources.IsNotUsePackedBeer : UIResources.IsUsePackedBeer, SetIsUsePackedBeer),
        (UIResources.ButtonSettingsTitle, ShowPackedBeerSettings)
      };

      // The first entry is passed as the initially selected item. The returned entry's Action is
      // called with the same view manager, which is how one menu opens the next. Because of the
      // null-conditional call, a returned entry whose Action is null runs nothing.
      viewManager.ShowChooserPopup(
        UIResources.PackedBeerAlcohol,
        packedBeerOperations,
        i => i.Header,
        packedBeerOperations.First(),
        ButtonWidth.Double).Action?.Invoke(viewManager);
    }

    /// <summary>
    /// Nomenclature loading menu. Its two toggles are methods of this class, while loading and the
    /// sync period are delegated to commonSettingsAndOperations.
    /// </summary>
    private void LoadAlcoholNomenclatureOperations(IViewManager viewManager)
    {
      try
      {
        log.Value.Info($"Pressed \"{UIResources.LoadAlcoholNomenclature}\".");
        var config = configService.Value.GetConfig();

        // Two headers follow the current config. For example, with IsAutoSyncNomenclature false
        // and IsShowProductsWithoutDishes true, the first entry reads IsAutoSyncNomenclature and
        // the last reads IsNotShowProductsWithoutDishes, so each names the change that pressing it
        // would make.
        var drawTicketOperations = new List<(string Header, Action<IViewManager> Action)>()
        {
          (config.IsAutoSyncNomenclature ? UIResources.IsNotAutoSyncNomenclature : UIResources.IsAutoSyncNomenclature, SetIsAutoSyncNomenclature),
          (UIResources.Load, commonSettingsAndOperations.LoadAlcoholProducts),
          (UIResources.PeriodMinutesSyncNomenclature, commonSettingsAndOperations.SetPeriodMinutesSyncNomenclature),
          (config.IsShowProductsWithoutDishes ? UIResources.IsNotShowProductsWithoutDishes : UIResources.IsShowProductsWithoutDishes, SetIsShowProductsWithoutDishes)
        };

        viewManager.ShowChooserPopup(
          UIResources.LoadAlcoholNomenclature,
          drawTicketOperations,
          i => i.Header,
          drawTicketOperations.First(),
          ButtonWidth.Double).Action?.Invoke(viewManager);
      }
      catch (Exception ex)
      {
        log.Value.Error($"Error while LoadAlcoholNomenclatureOperations button: {ex.ExceptionMessages()}");
        viewManager.ShowErrorPopup(ex.Message, null);
      }
    }

    /// <summary>
    /// Packed beer settings menu. Its length depends on whether EGAIS write-off acts are being sent
    /// for packed beer.
    /// </summary>
    private void ShowPackedBeerSettings(IViewManager viewManager)
    {
      try
      {
        log.Value.Info($"Pressed \"{UIResources.ButtonSettingsTitle}\" PackedBeer.");
        var config = configService.Value.GetConfig();

        // The first call below always adds an entry because needToAdd defaults to true, so First()
        // at the popup never sees an empty list.
        var strongAlcoholSettingsOperations = new List<(string Header, Action<IViewManager> Action)>();

        AddActionToListIfNeed(
          strongAlcoholSettingsOperations,
          config.IsSendPackedBeerEgaisWriteOffActs ? UIResources.IsNotSendPackedBeerEgaisWriteOffActs : UIResources.IsSendPackedBeerEgaisWriteOffActs,
          lightAlcoholSettingsAndOperations.SetIsSendPackedBeerEgaisWriteOffActs);

        // Cheques and FSRARId appear only while IsSendPackedBeerEgaisWriteOffActs is true. With it
        // false the menu holds just the toggle; with it true it holds three entries: toggle,
        // Cheques, FSRARId. The flag is read once, before the popup, so the list reflects its
        // value when the menu opened.
        AddActionToListIfNeed(
          strongAlcoholSettingsOperations,
          UIResources.Cheques,
          lightAlcoholSettingsAndOperations.ShowPackedBeerMarkSalesInfo,
          config.IsSendPackedBeerEgaisWriteOffActs);

        // The FSRAR id setter belongs to strongAlcoholSettingsAndOperations and is the same method
        // offered in the strong alcohol and keg beer settings menus.
        AddActionToListIfNeed(
          strongAlcoholSettingsOperations,
          UIResources.FSRARId,
          strongAlcoholSettingsAndOperations.SetFsrarId,
          config.IsSendPackedBeerEgaisWriteOffActs);

        viewManager.ShowChooserPopup(
          UIResources.ChestnyZnakSettingsTitle,
          strongAlcoholSettingsOperations,
          i => i.Header,
          strongAlcoholSettingsOperations.First(),
          ButtonWidth.Double).Action?.Invoke(viewManager);
      }
      catch (Exception ex)
      {
        log.Value.Error($"Error while ShowDraftBeerSettings button: {ex.ExceptionMessages()}");
        viewManager.ShowErrorPopup(ex.Message, null);
      }
    }

    /// <summary>
    /// Adds (name, action) only when needToAdd is true. The default lets unconditional entries use
    /// the same call form as conditional ones. Neither name nor action is checked, so null values
    /// or repeated headers are added as given.
    /// </summary>
    private void AddActionToListIfNeed(ICollection<(string Header, Action<IViewManager> Action)> list, string name, Action<IViewManager> action, bool needToAdd = true)
    {
      if (needToAdd) list.Add((name, action));
    }

    /// <summary>
    /// Включить/отключить автоматическую синхронизацию номенклатуры.
    /// </summary>
    public void SetIsAutoSyncNomenclature(IViewManager viewManager)
    {
      try
      {
        // Every toggle in this class follows the same order: read the config, log the pressed
        // label, capture the old value, confirm, flip, save, report, log the change. This one
        // controls automatic nomenclature sync.
        var config = configService.Value.GetConfig();

        // Worked out the same way as the header in LoadAlcoholNomenclatureOperations, so the log
        // names the button the user saw; a current value of true gives IsNotAutoSyncNomenclature.
        var menuName = config.IsAutoSyncNomenclature ? UIResources.IsNotAutoSyncNomenclature : UIResources.IsAutoSyncNomenclature;
        log.Value.Info($"Pressed \"{menuName}\".");

        // The old value is captured once, so the confirmation text, the saved value and the log
        // line all come from a single read.
        var isAutoSyncNomenclature = config.IsAutoSyncNomenclature;
        // The confirmation text describes the change about to be made: when the flag is currently
        // true it asks to confirm turning sync off. Cancel returns with nothing saved or logged
        // beyond the press.
        if (!viewManager.ShowOkCancelPopup(
          UIResources.AutoSyncNomenclature,
          isAutoSyncNomenclature ?
          UIResources.ConfirmationChangeIsNotAutoSyncNomenclature
          : UIResources.ConfirmationChangeIsAutoSyncNomenclature))
        {
          return;
        }

        // Saving comes before the success popup, so if SaveConfig throws the user sees the catch's
        // error popup instead of a success message.
        config.IsAutoSyncNomenclature = !isAutoSyncNomenclature;
        configService.Value.SaveConfig(config);

        viewManager.ShowOkPopup(UIResources.Message, config.IsAutoSyncNomenclature
          ? UIResources.IsAutoSyncNomenclatureChanged
          : UIResources.NotIsAutoSyncNomenclatureChanged);
        // Logged after the popup closes; with the flag previously false this writes changed from
        // [False] to [True].
        log.Value.Info($"{nameof(config.IsAutoSyncNomenclature)} changed from [{isAutoSyncNomenclature}] to [{!isAutoSyncNomenclature}].");
      }
      catch (Exception ex)
      {
        // Errors are logged and shown but not rethrown, so the menu that called this toggle
        // returns normally and the catch blocks further up see nothing.
        log.Value.Error($"Error while {nameof(SetIsAutoSyncNomenclature)} button: {ex.ExceptionMessages()}");
        viewManager.ShowErrorPopup(ex.Message, null);
      }
    }

    /// <summary>
    /// Отображать ли продукты без блюд.
    /// </summary>
    public void SetIsShowProductsWithoutDishes(IViewManager viewManager)
    {
      try
      {
        // Same toggle sequence, for IsShowProductsWithoutDishes, whose label in
        // LoadAlcoholNomenclatureOperations is chosen by the same rule as menuName here.
        var config = configService.Value.GetConfig();

        var menuName = config.IsShowProductsWithoutDishes ? UIResources.IsNotShowProductsWithoutDishes : UIResources.IsShowProductsWithoutDishes;
        log.Value.Info($"Pressed \"{menuName}\".");

        var isShowProductsWithoutDishes = config.IsShowProductsWithoutDishes;
        if (!viewManager.ShowOkCancelPopup(
          UIResources.EnterIsShowProductsWithoutDishes,
          isShowProductsWithoutDishes ?
          UIResources.ConfirmationChangeIsNotShowProductsWithoutDishes
          : UIResources.ConfirmationChangeIsShowProductsWithoutDishes))
        {
          return;
        }

        // Flip, save, then report by the new value: previously false gives
        // IsShowProductsWithoutDishesChanged.
        config.IsShowProductsWithoutDishes = !isShowProductsWithoutDishes;
        configService.Value.SaveConfig(config);
        viewManager.ShowOkPopup(UIResources.Message, config.IsShowProductsWithoutDishes
          ? UIResources.IsShowProductsWithoutDishesChanged
          : UIResources.NotIsShowProductsWithoutDishesChanged);
        log.Value.Info($"{nameof(config.IsShowProductsWithoutDishes)} changed from [{isShowProductsWithoutDishes}] to [{!isShowProductsWithoutDishes}].");
      }
      catch (Exception ex)
      {
        log.Value.Error($"Error while {nameof(SetIsShowProductsWithoutDishes)} button: {ex.ExceptionMessages()}");
        viewManager.ShowErrorPopup(ex.Message, null);
      }
    }

    /// <summary>
    /// Keg beer menu with four fixed entries. Only the first header depends on the config, and the
    /// settings entry opens the longer submenu in ShowDraftBeerSettings.
    /// </summary>
    private void ShowDraftBeerOperations(IViewManager viewManager)
    {
      try
      {
        log.Value.Info($"Pressed \"{UIResources.KegAlcohol}\".");

        // The config is read inline just for this label; SetIsUseDraughtBeer reads it again when
        // pressed.
        var draftAlcoholOperations = new List<(string Header, Action<IViewManager> Action)>()
        {
          (configService.Value.GetConfig().IsUseDraughtBeer ? UIResources.IsNotUseDraughtBeer : UIResources.IsUseDraughtBeer, SetIsUseDraughtBeer),
          (UIResources.ConnectKegToTap, lightAlcoholSettingsAndOperations.ConnectingKegToTap),
          (UIResources.ButtonDraftBeerDocumentsTitle, lightAlcoholSettingsAndOperations.ShowDraftBeerDocuments),
          (UIResources.ButtonSettingsTitle, ShowDraftBeerSettings),
        };

        viewManager.ShowChooserPopup(
          UIResources.KegAlcohol,
          draftAlcoholOperations,
          i => i.Header,
          draftAlcoholOperations.First(),
          ButtonWidth.Double).Action?.Invoke(viewManager);
      }
      catch (Exception ex)
      {
        log.Value.Error($"Error while ShowDraftBeerOperations button: {ex.ExceptionMessages()}");
        viewManager.ShowErrorPopup(ex.Message, null);
      }
    }

    /// <summary>
    /// Tap management menu, offered from the keg beer settings. Which entries appear depends on
    /// whether any tap exists.
    /// </summary>
    private void ShowTapOperations(IViewManager viewManager)
    {
      try
      {
        log.Value.Info($"Pressed \"{UIResources.TapOperationsTitle}\".");
        // The database is queried once per opening, and this single result gates every entry that
        // needs an existing tap.
        var anyTaps = kegTapAndAmountDbOperations.Value.GetAllKegTaps().Any();

        var tapOperations = new List<(string Header, Action<IViewManager> Action)>();
        AddActionToListIfNeed(
          tapOperations,
          UIResources.TapOperationDisconnectingKegFromTap,
          lightAlcoholSettingsAndOperations.DisconnectingKegFromTap,
          anyTaps);
        // AddTap is the only unconditional entry, so with no taps the menu offers just AddTap and
        // First() still has an item. With at least one tap all five appear, in the order
        // disconnect, add, remove, edit, info.
        AddActionToListIfNeed(
          tapOperations,
          UIResources.TapOperationAddTap,
          lightAlcoholSettingsAndOperations.AddTap);
        AddActionToListIfNeed(
          tapOperations,
          UIResources.TapOperationRemoveTap,
          lightAlcoholSettingsAndOperations.RemoveTap,
          anyTaps);
        AddActionToListIfNeed(
          tapOperations,
          UIResources.TapOperationEditTap,
          lightAlcoholSettingsAndOperations.EditTap,
          anyTaps);
        AddActionToListIfNeed(
          tapOperations,
          UIResources.TapsInfo,
          lightAlcoholSettingsAndOperations.ShowTapInfo,
          anyTaps);

        viewManager.ShowChooserPopup(
          UIResources.TapOperationsTitle,
          tapOperations,
          i => i.Header,
          tapOperations.First(),
          ButtonWidth.Double).Action?.Invoke(viewManager);
      }
      catch (Exception ex)
      {
        log.Value.Error($"Error while ShowTapOperations button: {ex.ExceptionMessages()}");
        viewManager.ShowErrorPopup(ex.Message, null);
      }
    }

    /// <summary>
    /// Keg beer settings menu. Entries are added in a fixed order, several of them depending on
    /// config flags, and the config is read again at each condition.
    /// </summary>
    private void ShowDraftBeerSettings(IViewManager viewManager)
    {
      try
      {
        log.Value.Info($"Pressed \"{UIResources.ButtonSettingsTitle}\" DraftBeer.");

        // Example: with UseVersionWithLoadTTK and IsSendKegBeerEgaisWriteOffActs both false the
        // menu has 16 entries, including AmountOperations and VersionWithLoadTTK. With TTK,
        // IsDiscountUseForRounding and write-off acts all true it has 17, dropping those two and
        // adding the discount toggle, the rounding discount and FSRARId.
        var strongAlcoholSettingsOperations = new List<(string Header, Action<IViewManager> Action)>();
        AddActionToListIfNeed(
          strongAlcoholSettingsOperations,
          UIResources.SettingsInfoTitle,
          ShowDraughtBeerSettingsInfo);
        // Exactly one of this entry and the next is added, chosen by UseVersionWithLoadTTK. Both
        // carry the same header, so the user sees one nomenclature button that leads to a
        // different setter.
        AddActionToListIfNeed(
          strongAlcoholSettingsOperations,
          UIResources.ChestnyZnakSettingsSetNomenclatures,
          lightAlcoholSettingsAndOperations.SetKegNomenclatures,
          !configService.Value.GetConfig().UseVersionWithLoadTTK);
        AddActionToListIfNeed(
          strongAlcoholSettingsOperations,
          UIResources.ChestnyZnakSettingsSetNomenclatures,
          lightAlcoholSettingsAndOperations.SetNomenclaturesVersionWithLoadTTK,
          configService.Value.GetConfig().UseVersionWithLoadTTK);
        // Opens the tap menu as a submenu; its own try/catch handles errors there.
        AddActionToListIfNeed(
          strongAlcoholSettingsOperations,
          UIResources.TapOperationsTitle,
          ShowTapOperations);
        // Amount operations are offered only while UseVersionWithLoadTTK is false.
        AddActionToListIfNeed(
          strongAlcoholSettingsOperations,
          UIResources.AmountOperationsTitle,
          lightAlcoholSettingsAndOperations.ShowAmountOperations,
          !configService.Value.GetConfig().UseVersionWithLoadTTK);
        AddActionToListIfNeed(
          strongAlcoholSettingsOperations,
          UIResources.Inn,
          lightAlcoholSettingsAndOperations.SetChestnyZnakInn);
        AddActionToListIfNeed(
          strongAlcoholSettingsOperations,
          UIResources.Kpp,
          lightAlcoholSettingsAndOperations.SetChestnyZnakKpp);
        AddActionToListIfNeed(
          strongAlcoholSettingsOperations,
          UIResources.FiasId,
          lightAlcoholSettingsAndOperations.SetFiasId);
        AddActionToListIfNeed(
          strongAlcoholSettingsOperations,
          UIResources.Certificate,
          lightAlcoholSettingsAndOperations.SetCertificateName);
        AddActionToListIfNeed(
          strongAlcoholSettingsOperations,
          UIResources.ChestnyZnakDataExchangePeriodMinutes,
          lightAlcoholSettingsAndOperations.SetPeriodMinutesChestnyZnakDataExchange);
        AddActionToListIfNeed(
          strongAlcoholSettingsOperations,
          UIResources.ChestnyZnakSettingsSetStorageDaysLimit,
          lightAlcoholSettingsAndOperations.SetStorageDaysLimit);
        AddActionToListIfNeed(
          strongAlcoholSettingsOperations,
          UIResources.ChestnyZnakAddressV3,
          lightAlcoholSettingsAndOperations.SetChestnyZnakAddressV3);
        AddActionToListIfNeed(
          strongAlcoholSettingsOperations,
          UIResources.ChestnyZnakAddressV4,
          lightAlcoholSettingsAndOperations.SetChestnyZnakAddressV4);
        // Offered only while UseVersionWithLoadTTK is false, because SetUseVersionWithLoadTTK can
        // only turn it on; once set, the entry disappears from this menu.
        AddActionToListIfNeed(
          strongAlcoholSettingsOperations,
          UIResources.VersionWithLoadTTK,
          SetUseVersionWithLoadTTK,
          !configService.Value.GetConfig().UseVersionWithLoadTTK);
        // The rounding-discount toggle exists only in the TTK mode, and its label names the change
        // a press would make.
        AddActionToListIfNeed(
          strongAlcoholSettingsOperations,
          configService.Value.GetConfig().IsDiscountUseForRounding
            ? UIResources.IsDiscountNotUseForRounding
            : UIResources.IsDiscountUseForRounding,
          SetIsDiscountUseForRounding,
          configService.Value.GetConfig().UseVersionWithLoadTTK);        
        // The discount itself can be set only when both conditions hold. Example: TTK true with
        // IsDiscountUseForRounding false shows the toggle but not this entry.
        AddActionToListIfNeed(
          strongAlcoholSettingsOperations,
          UIResources.DiscountForRounding,
          lightAlcoholSettingsAndOperations.SetRoundingDiscount,
          configService.Value.GetConfig().UseVersionWithLoadTTK && configService.Value.GetConfig().IsDiscountUseForRounding);
        // Shown unconditionally; the label flips with IsUseKegExpirationToChestnyZnak.
        AddActionToListIfNeed(
          strongAlcoholSettingsOperations,
          configService.Value.GetConfig().IsUseKegExpirationToChestnyZnak
            ? UIResources.IsNotUseKegExpirationToChestnyZnak
            : UIResources.IsUseKegExpirationToChestnyZnak,
          SetIsUseKegExpirationToChestnyZnak);
        AddActionToListIfNeed(
          strongAlcoholSettingsOperations,
          configService.Value.GetConfig().IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak
            ? UIResources.IsNotAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak
            : UIResources.IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak,
          SetIsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak);
        // The keg write-off toggle itself is always shown; it gates the FSRARId entry just below.
        AddActionToListIfNeed(
          strongAlcoholSettingsOperations,
          configService.Value.GetConfig().IsSendKegBeerEgaisWriteOffActs
            ? UIResources.IsNotSendKegBeerEgaisWriteOffActs
            : UIResources.IsSendKegBeerEgaisWriteOffActs,
          lightAlcoholSettingsAndOperations.SetIsSendKegBeerEgaisWriteOffActs);
        // FSRARId appears only while keg write-off acts are being sent, mirroring the rule in
        // ShowPackedBeerSettings.
        AddActionToListIfNeed(
          strongAlcoholSettingsOperations,
          UIResources.FSRARId,
          strongAlcoholSettingsAndOperations.SetFsrarId,
          configService.Value.GetConfig().IsSendKegBeerEgaisWriteOffActs);

        viewManager.ShowChooserPopup(
          UIResources.ChestnyZnakSettingsTitle,
          strongAlcoholSettingsOperations,
          i => i.Header,
          strongAlcoholSettingsOperations.First(),
          ButtonWidth.Double).Action?.Invoke(viewManager);
      }
      catch (Exception ex)
      {
        log.Value.Error($"Error while ShowDraftBeerSettings button: {ex.ExceptionMessages()}");
        viewManager.ShowErrorPopup(ex.Message, null);
      }
    }

    /// <summary>
    /// Toggle for IsUseDraughtBeer. It is reached from the first entry of ShowDraftBeerOperations,
    /// whose header comes from the same rule as menuName.
    /// </summary>
    public void SetIsUseDraughtBeer(IViewManager viewManager)
    {
      try
      {
        var config = configService.Value.GetConfig();

        var menuName = config.IsUseDraughtBeer ? UIResources.IsNotUseDraughtBeer : UIResources.IsUseDraughtBeer;
        log.Value.Info($"Pressed \"{menuName}\".");

        var isUseDraughtBeer = config.IsUseDraughtBeer;
        if (!viewManager.ShowOkCancelPopup(
                UIResources.EnterIsUseDraughtBeer,
                isUseDraughtBeer ?
                  UIResources.ConfirmationChangeIsNotUseDraughtBeer :
                  UIResources.ConfirmationChangeIsUseDraughtBeer))
        {
          return;
        }

        // Flip, save, then report by the new value: previously true saves false and shows
        // NotUseDraughtBeerChanged.
        config.IsUseDraughtBeer = !isUseDraughtBeer;
        configService.Value.SaveConfig(config);

        viewManager.ShowOkPopup(UIResources.Message, config.IsUseDraughtBeer
          ? UIResources.UseDraughtBeerChanged
          : UIResources.NotUseDraughtBeerChanged);
        log.Value.Info($"{nameof(config.IsUseDraughtBeer)} changed from [{isUseDraughtBeer}] to [{!isUseDraughtBeer}].");
      }
      catch (Exception ex)
      {
        log.Value.Error($"Error while {nameof(SetIsUseDraughtBeer)} button: {ex.ExceptionMessages()}");
        viewManager.ShowErrorPopup(ex.Message, null);
      }
    }

    /// <summary>
    /// Выбрать версию с ттк.
    /// </summary>
    public void SetUseVersionWithLoadTTK(IViewManager viewManager)
    {
      try
      {
        // Switches the keg settings to the TTK mode. Unlike the toggles, this method only turns
        // the flag on.
        log.Value.Info($"Pressed \"{UIResources.VersionWithLoadTTK}\".");
        var config = configService.Value.GetConfig();

        // When the flag is already true, the method shows an error popup and leaves without
        // asking; nothing in this class sets it back to false.
        if (config.UseVersionWithLoadTTK)
        {
          viewManager.ShowErrorPopup(
            UIResources.Message,
            UIResources.VersionWithLoadTTKAlreadySet);
          return;
        }

        // Confirming saves the flag and then clears the tap volumes and products. Cancel leaves
        // both the config and the taps untouched.
        if (viewManager.ShowOkCancelPopup(
          UIResources.EnterUseVersionWithLoadTTK,
          UIResources.ConfirmationChangeUseVersionWithLoadTTK))
        {
          config.UseVersionWithLoadTTK = true;
          // The flag is saved before ClearTapsVolumesAndProducts runs. If clearing throws, the
          // saved value stays true and the catch shows the error, and from then on the menu no
          // longer offers this entry.
          configService.Value.SaveConfig(config);
          kegTapAndAmountDbOperations.Value.ClearTapsVolumesAndProducts();
          viewManager.ShowOkPopup(
            UIResources.Message,
                  UIResources.UseVersionWithLoadTTKChanged);
          log.Value.Info($"{nameof(config.UseVersionWithLoadTTK)} changed.");
        }
      }
      catch (Exception ex)
      {
        log.Value.Error($"Error while {nameof(SetUseVersionWithLoadTTK)} button: {ex.ExceptionMessages()}");
        viewManager.ShowErrorPopup(ex.Message, null);
      }
    }

    /// <summary>
    /// Включить/отключить использование дисконта для добора до наполненной тары.
    /// </summary>
    public void SetIsDiscountUseForRounding(IViewManager viewManager)
    {
      try
      {
        // Toggle for IsDiscountUseForRounding, offered only in the TTK mode; its value also
        // decides whether the rounding discount setter appears in ShowDraftBeerSettings.
        var config = configService.Value.GetConfig();

        var menuName = config.IsDiscountUseForRounding ? UIResources.IsDiscountNotUseForRounding : UIResources.IsDiscountUseForRounding;
        log.Value.Info($"Pressed \"{menuName}\".");

        var isDiscountUseForRounding = config.IsDiscountUseForRounding;
        if (!viewManager.ShowOkCancelPopup(
          UIResources.EnterIsDiscountUseForRounding,
          isDiscountUseForRounding
            ? UIResources.ConfirmationChangeIsDiscountNotUseForRounding
            : UIResources.ConfirmationChangeIsDiscountUseForRounding))
        {
          return;
        }

        // Flip, save, report by the new value. Turning the flag off keeps the stored discount id,
        // so ShowDraughtBeerSettingsInfo can still look it up.
        config.IsDiscountUseForRounding = !isDiscountUseForRounding;
        configService.Value.SaveConfig(config);
        viewManager.ShowOkPopup(
          UIResources.Message,
          config.IsDiscountUseForRounding
            ? UIResources.DiscountUseForRoundingChanged
            : UIResources.DiscountNotUseForRoundingChanged);
        log.Value.Info($"{nameof(config.IsDiscountUseForRounding)} changed from [{isDiscountUseForRounding}] to [{!isDiscountUseForRounding}].");
      }
      catch (Exception ex)
      {
        log.Value.Error($"Error while {nameof(SetIsDiscountUseForRounding)} button: {ex.ExceptionMessages()}");
        viewManager.ShowErrorPopup(ex.Message, null);
      }
    }

    /// <summary>
    /// Включить/отключить вывод розлива из-за возможного нецелевого использования КИЗа.
    /// </summary>
    public void SetIsUseKegExpirationToChestnyZnak(IViewManager viewManager)
    {
      try
      {
        // Toggle for IsUseKegExpirationToChestnyZnak, following the same confirm, flip, save,
        // report, log order.
        var config = configService.Value.GetConfig();

        var menuName = config.IsUseKegExpirationToChestnyZnak ? UIResources.IsNotUseKegExpirationToChestnyZnak : UIResources.IsUseKegExpirationToChestnyZnak;
        log.Value.Info($"Pressed \"{menuName}\".");

        var isUseKegExpirationToChestnyZnak = config.IsUseKegExpirationToChestnyZnak;
        if (!viewManager.ShowOkCancelPopup(
          UIResources.EnterIsUseKegExpirationToChestnyZnak,
          isUseKegExpirationToChestnyZnak
            ? UIResources.ConfirmationChangeIsNotUseKegExpirationToChestnyZnak
            : UIResources.ConfirmationChangeIsUseKegExpirationToChestnyZnak))
        {
          return;
        }

        // The new value decides the result message: previously false saves true and shows
        // IsUseKegExpirationToChestnyZnakChanged.
        config.IsUseKegExpirationToChestnyZnak = !isUseKegExpirationToChestnyZnak;
        configService.Value.SaveConfig(config);
        viewManager.ShowOkPopup(
          UIResources.Message,
          config.IsUseKegExpirationToChestnyZnak
            ? UIResources.IsUseKegExpirationToChestnyZnakChanged
            : UIResources.NotIsUseKegExpirationToChestnyZnakChanged);
        log.Value.Info($"{nameof(config.IsUseKegExpirationToChestnyZnak)} changed from [{isUseKegExpirationToChestnyZnak}] to [{!isUseKegExpirationToChestnyZnak}].");
      }
      catch (Exception ex)
      {
        log.Value.Error($"Error while {nameof(SetIsUseKegExpirationToChestnyZnak)} button: {ex.ExceptionMessages()}");
        viewManager.ShowErrorPopup(ex.Message, null);
      }
    }

    /// <summary>
    /// Opens a read-only summary of the keg beer settings built from the current config.
    /// </summary>
    public void ShowDraughtBeerSettingsInfo(IViewManager viewManager)
    {
      try
      {
        log.Value.Info($"Pressed \"{UIResources.SettingsInfoTitle}\".");
        var config = configService.Value.GetConfig();
        // The discount name is looked up only when DiscountForRoundingId has a value. A missing id
        // and a lookup that returns null both pass null to ToDraughtBeerViewModel, so the summary
        // can be built without a discount.
        windowsShower.Value.Show(
            new ViewModels.Settings.DraughtBeer.DraughtBeerSettingsInfoViewModel(
                config.ToDraughtBeerViewModel(config.DiscountForRoundingId.HasValue
                  ? PluginContext.Operations.TryGetDiscountTypeById(config.DiscountForRoundingId.Value)?.Name
                  : null)));
      }
      catch (Exception ex)
      {
        log.Value.Error($"Error while {nameof(ShowDraughtBeerSettingsInfo)} button: {ex.ExceptionMessages()}");
        viewManager.ShowErrorPopup(ex.Message, null);
      }
    }

    /// <summary>
    /// Включить/отключить авто создание документов розничной продажи в Честном знаке.
    /// </summary>
    private void SetIsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak(IViewManager viewManager)
    {
      try
      {
        // Toggle for IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak, reached from the keg
        // beer settings menu.
        var config = configService.Value.GetConfig();

        var menuName = config.IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak ? UIResources.IsNotAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak : UIResources.IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak;
        log.Value.Info($"Pressed \"{menuName}\".");

        var isAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak = config.IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak;
        if (!viewManager.ShowOkCancelPopup(
          UIResources.EnterIsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak,
          isAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak ?
          UIResources.ConfirmationChangeIsNotAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak
          : UIResources.ConfirmationChangeIsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak))
        {
          return;
        }

        // Flip and save; the report and the log line both come from the value captured before the
        // change.
        config.IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak = !isAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak;
        configService.Value.SaveConfig(config);
        viewManager.ShowOkPopup(UIResources.Message, config.IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak
          ? UIResources.IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnakChanged
          : UIResources.NotIsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnakChanged);
        log.Value.Info($"{nameof(config.IsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak)} changed from [{isAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak}] to [{!isAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak}].");
      }
      catch (Exception ex)
      {
        log.Value.Error($"Error while {nameof(SetIsAutoCreateWithdrawalDraughtBeerDocumentInChestnyZnak)} button: {ex.ExceptionMessages()}");
        viewManager.ShowErrorPopup(ex.Message, null);
      }
    }

    /// <summary>
    /// Strong alcohol menu with five fixed entries. Only the first header depends on the config,
    /// and the last entry opens ShowStrongAlcoholSettings.
    /// </summary>
    private void ShowStrongAlcoholOperations(IViewManager viewManager)
    {
      try
      {
        log.Value.Info($"Pressed \"{UIResources.StrongAlcohol}\".");

        // The first header names the action a press would take: with IsUseStrongAlcohol true it
        // reads IsNotUseStrongAlcohol. The other operations are delegated to
        // strongAlcoholSettingsAndOperations.
        var strongAlcoholOperations = new List<(string Header, Action<IViewManager> Action)>()
        {
          (configService.Value.GetConfig().IsUseStrongAlcohol ? UIResources.IsNotUseStrongAlcohol : UIResources.IsUseStrongAlcohol, SetIsUseStrongAlcohol),
          (UIResources.OpenForBottling, strongAlcoholSettingsAndOperations.OpenForBottling),
          (UIResources.InventariseLeftovers, strongAlcoholSettingsAndOperations.InventariseStrongAlcoholLeftOvers),
          (UIResources.ChangePoppedExciseStampVolume, strongAlcoholSettingsAndOperations.ChangeExciseStampVolume),
          (UIResources.ButtonSettingsTitle, ShowStrongAlcoholSettings)
        };

        viewManager.ShowChooserPopup(
          UIResources.StrongAlcohol,
          strongAlcoholOperations,
          i => i.Header,
          strongAlcoholOperations.First(),
          ButtonWidth.Double).Action?.Invoke(viewManager);
      }
      catch (Exception ex)
      {
        log.Value.Error($"Error while ShowStrongAlcoholOperations button: {ex.ExceptionMessages()}");
        viewManager.ShowErrorPopup(ex.Message, null);
      }
    }

    /// <summary>
    /// Strong alcohol settings menu. All seven entries are always added, so the list is never
    /// empty.
    /// </summary>
    private void ShowStrongAlcoholSettings(IViewManager viewManager)
    {
      try
      {
        log.Value.Info($"Pressed \"{UIResources.ButtonSettingsTitle}\" StrongAlcohol.");

        var strongAlcoholSettingsOperations = new List<(string Header, Action<IViewManager> Action)>();
        AddActionToListIfNeed(
          strongAlcoholSettingsOperations,
          UIResources.SettingsInfoTitle,
          ShowStrongAlcoholSettingsInfo);
        AddActionToListIfNeed(
          strongAlcoholSettingsOperations,
          UIResources.FSRARId,
          strongAlcoholSettingsAndOperations.SetFsrarId);
        AddActionToListIfNeed(
          strongAlcoholSettingsOperations,
          UIResources.UtmAddress,
          strongAlcoholSettingsAndOperations.SetUtmAddress);
        AddActionToListIfNeed(
          strongAlcoholSettingsOperations,
          UIResources.ChestnyZnakSettingsSetNomenclatures,
          strongAlcoholSettingsAndOperations.SetStrongAlcoholNomenclatures);
        // This header shows the current cocktail mode, EnterIsCocktailsByTechCard when
        // IsCocktailsByTechCard is true, rather than naming an on or off action the way the toggle
        // headers do.
        AddActionToListIfNeed(
          strongAlcoholSettingsOperations,
          configService.Value.GetConfig().IsCocktailsByTechCard ? UIResources.EnterIsCocktailsByTechCard : UIResources.EnterIsCocktailsByInventarisation,
          SetStrongAlcoholCocktailsMode);
        AddActionToListIfNeed(
          strongAlcoholSettingsOperations,
          UIResources.ControlSaleTime,
          SetStrongAlcoholSaleByTimeSettings);
        // The label follows IsCheckExciseStampActivityInUtm: true gives the Off prompt, false the
        // On prompt.
        AddActionToListIfNeed(strongAlcoholSettingsOperations,
          configService.Value.GetConfig().IsCheckExciseStampActivityInUtm
            ? UIResources.EnterCheckExciseStampActivityInUtmOff
            : UIResources.EnterCheckExciseStampActivityInUtmOn,
          SetCheckExciseStampActivityInUtm);

        viewManager.ShowChooserPopup(
          UIResources.StrongAlcoholSettingsTitle,
          strongAlcoholSettingsOperations,
          i => i.Header,
          strongAlcoholSettingsOperations.First(),
          ButtonWidth.Double).Action?.Invoke(viewManager);
      }
      catch (Exception ex)
      {
        log.Value.Error($"Error while ShowStrongAlcoholSettings button: {ex.ExceptionMessages()}");
        viewManager.ShowErrorPopup(ex.Message, null);
      }
    }

    /// <summary>
    /// Submenu for time-based sale control. It holds one toggle and three setters delegated to
    /// strongAlcoholSettingsAndOperations.
    /// </summary>
    private void SetStrongAlcoholSaleByTimeSettings(IViewManager viewManager)
    {
      try
      {
        log.Value.Info($"Pressed \"{UIResources.ControlSaleTime}\".");

        // The toggle header is ControlSaleTimeOff while control is on and ControlSaleTimeOn while
        // it is off.
        var strongAlcoholSaleByTimeSettingsOperations = new List<(string Header, Action<IViewManager> Action)>()
        {
          (configService.Value.GetConfig().IsNeedStrongAlcoholSaleByTimeControl ? UIResources.ControlSaleTimeOff : UIResources.ControlSaleTimeOn, SetNeedStrongAlcoholSaleByTimeControl),
          (UIResources.SaleInterval, strongAlcoholSettingsAndOperations.SetStrongAlcoholSaleTimeInterval),
          (UIResources.NotificationInterval, strongAlcoholSettingsAndOperations.SetNotificationTime),
          (UIResources.NotificationPeriodicity, strongAlcoholSettingsAndOperations.SetNotificationDisplayPeriodicity)
        };

        viewManager.ShowChooserPopup(
          UIResources.SaleByTime,
          strongAlcoholSaleByTimeSettingsOperations,
          i => i.Header,
          strongAlcoholSaleByTimeSettingsOperations.First(),
          ButtonWidth.Double).Action?.Invoke(viewManager);
      }
      catch (Exception ex)
      {
        log.Value.Error($"Error while SetStrongAlcoholSaleByTimeSettings button: {ex.ExceptionMessages()}");
        viewManager.ShowErrorPopup(ex.Message, null);
      }
    }

    /// <summary>
    /// Включить/отключить крепкий алкоголь.
    /// </summary>
    public void SetIsUseStrongAlcohol(IViewManager viewManager)
    {
      try
      {
        // Toggle for IsUseStrongAlcohol, reached from the first entry of
        // ShowStrongAlcoholOperations.
        var config = configService.Value.GetConfig();

        var menuName = config.IsUseStrongAlcohol ? UIResources.IsNotUseStrongAlcohol : UIResources.IsUseStrongAlcohol;
        log.Value.Info($"Pressed \"{menuName}\".");

        var isUseStrongAlcohol = config.IsUseStrongAlcohol;
        if (!viewManager.ShowOkCancelPopup(
          UIResources.EnterIsUseStrongAlcohol,
          isUseStrongAlcohol ?
          UIResources.ConfirmationChangeIsNotUseStrongAlcohol
          : UIResources.ConfirmationChangeIsUseStrongAlcohol))
        {
          return;
        }

        // Flip, save, then report by the new value: previously false saves true and shows
        // UseStrongAlcoholChanged.
        config.IsUseStrongAlcohol = !isUseStrongAlcohol;
        configService.Value.SaveConfig(config);
        viewManager.ShowOkPopup(UIResources.Message, config.IsUseStrongAlcohol
          ? UIResources.UseStrongAlcoholChanged
          : UIResources.NotUseStrongAlcoholChanged);
        log.Value.Info($"{nameof(config.IsUseStrongAlcohol)} changed from [{isUseStrongAlcohol}] to [{!isUseStrongAlcohol}].");
      }
      catch (Exception ex)
      {
        log.Value.Error($"Error while {nameof(SetIsUseStrongAlcohol)} button: {ex.ExceptionMessages()}");
        viewManager.ShowErrorPopup(ex.Message, null);
      }
    }

    /// <summary>
    /// Изменить режим работы коктейлей.
    /// </summary>
    public void SetStrongAlcoholCocktailsMode(IViewManager viewManager)
    {
      try
      {
        // Switches cocktail handling between the tech-card mode and the inventarisation mode. The
        // log line repeats the header rule from ShowStrongAlcoholSettings.
        var config = configService.Value.GetConfig();
        log.Value.Info($"Pressed \"{(config.IsCocktailsByTechCard ? UIResources.EnterIsCocktailsByTechCard : UIResources.EnterIsCocktailsByInventarisation)}\".");

        var isCocktailsByTechCard = config.IsCocktailsByTechCard;
        // The title is always EnterIsCocktailsByTechCard; the text names the mode being switched
        // to. While the tech-card mode is in use it asks to confirm the inventarisation mode.
        if (!viewManager.ShowOkCancelPopup(
          UIResources.EnterIsCocktailsByTechCard,
          isCocktailsByTechCard
            ? UIResources.ConfirmationChangeIsCocktailsByInventarisation
            : UIResources.ConfirmationChangeIsCocktailsByTechCard))
        {
          return;
        }

        config.IsCocktailsByTechCard = !isCocktailsByTechCard;
        configService.Value.SaveConfig(config);
        // Here the change is logged before the success popup, the reverse of the other toggles, so
        // the log entry exists even if the popup throws.
        log.Value.Info($"{nameof(config.IsCocktailsByTechCard)} changed from [{isCocktailsByTechCard}] to [{!isCocktailsByTechCard}].");

        viewManager.ShowOkPopup(
          UIResources.Message,
          config.IsCocktailsByTechCard
            ? UIResources.CocktailsByTechCardInUse
            : UIResources.CocktailsByInventarisationInUse);
      }
      catch (Exception ex)
      {
        log.Value.Error($"Error while {nameof(SetStrongAlcoholCocktailsMode)} button: {ex.ExceptionMessages()}");
        viewManager.ShowErrorPopup(ex.Message, null);
      }
    }

    /// <summary>
    /// Включить/отключить контроль времени продажи крепкого алкоголя.
    /// </summary>
    public void SetNeedStrongAlcoholSaleByTimeControl(IViewManager viewManager)
    {
      try
      {
        // This log line reads the config separately from the read just below, which is the one
        // used for the toggle.
        log.Value.Info($"Pressed \"{(configService.Value.GetConfig().IsNeedStrongAlcoholSaleByTimeControl ? UIResources.ControlSaleTimeOn : UIResources.ControlSaleTimeOff)}\".");

        var config = configService.Value.GetConfig();
        var isNeedStrongAlcoholSaleByTimeControl = config.IsNeedStrongAlcoholSaleByTimeControl;
        if (!viewManager.ShowOkCancelPopup(
          UIResources.SaleByTime,
          isNeedStrongAlcoholSaleByTimeControl
            ? UIResources.CancelStrongAlcoholSaleByTime
            : UIResources.UseStrongAlcoholSaleByTime))
        {
          return;
        }

        // Flip and save before touching the background task, so the task is changed only once the
        // new value has been stored.
        config.IsNeedStrongAlcoholSaleByTimeControl = !isNeedStrongAlcoholSaleByTimeControl;
        configService.Value.SaveConfig(config);

        // After saving, the check task is started or cancelled to match the new value, so the
        // change takes effect without a restart. If SaveConfig throws, this step is skipped and
        // the task keeps its previous state.
        if (config.IsNeedStrongAlcoholSaleByTimeControl)
          strongAlcoholSaleByTimeManager.Value.StartCheckStrongAlcoholSaleTimeTask();
        else
          strongAlcoholSaleByTimeManager.Value.CancelCheckStrongAlcoholSaleTimeTask();

        viewManager.ShowOkPopup(
          UIResources.Message,
          config.IsNeedStrongAlcoholSaleByTimeControl
            ? UIResources.ControlSaleTimeIsOn
            : UIResources.ControlSaleTimeIsOff);
        log.Value.Info($"{nameof(config.IsNeedStrongAlcoholSaleByTimeControl)} changed from [{isNeedStrongAlcoholSaleByTimeControl}] to [{!isNeedStrongAlcoholSaleByTimeControl}].");
      }
      catch (Exception ex)
      {
        log.Value.Error($"Error while {nameof(SetNeedStrongAlcoholSaleByTimeControl)} button: {ex.ExceptionMessages()}");
        viewManager.ShowErrorPopup(ex.Message, null);
      }
    }

    /// <summary>
    /// Opens a read-only summary of the strong alcohol settings built from the current config.
    /// </summary>
    public void ShowStrongAlcoholSettingsInfo(IViewManager viewManager)
    {
      try
      {
        log.Value.Info($"Pressed \"{UIResources.SettingsInfoTitle}\".");
        var config = configService.Value.GetConfig();
        windowsShower.Value.Show(
          new ViewModels.Settings.StrongAlcohol.StrongAlcoholSettingsInfoViewModel(
            config.ToStrongAlcoholViewModel()));
      }
      catch (Exception ex)
      {
        log.Value.Error($"Error while {nameof(ShowStrongAlcoholSettingsInfo)} button: {ex.ExceptionMessages()}");
        viewManager.ShowErrorPopup(ex.Message, null);
      }
    }

    /// <summary>
    /// Включить/отключить проверку активности акцизных марок в УТМ.
    /// </summary>
    public void SetCheckExciseStampActivityInUtm(IViewManager viewManager)
    {
      try
      {
        // Toggle for IsCheckExciseStampActivityInUtm. The logged label matches the header chosen
        // in ShowStrongAlcoholSettings.
        var config = configService.Value.GetConfig();
        log.Value.Info($"Pressed \"{(config.IsCheckExciseStampActivityInUtm ? UIResources.EnterCheckExciseStampActivityInUtmOff : UIResources.EnterCheckExciseStampActivityInUtmOn)}\".");

        var isCheckExciseStampActivityInUtm = config.IsCheckExciseStampActivityInUtm;
        if (!viewManager.ShowOkCancelPopup(
          UIResources.CheckExciseStampActivityInUtm,
          isCheckExciseStampActivityInUtm
            ? UIResources.CancelCheckExciseStampActivityInUtm
            : UIResources.UseCheckExciseStampActivityInUtm))
        {
          return;
        }

        // Flip, save, report, then log from the captured old value: previously true saves false
        // and shows CheckExciseStampActivityInUtmOff.
        config.IsCheckExciseStampActivityInUtm = !isCheckExciseStampActivityInUtm;
        configService.Value.SaveConfig(config);

        viewManager.ShowOkPopup(
          UIResources.Message,
          config.IsCheckExciseStampActivityInUtm
            ? UIResources.CheckExciseStampActivityInUtmOn
            : UIResources.CheckExciseStampActivityInUtmOff);
        log.Value.Info($"{nameof(config.IsCheckExciseStampActivityInUtm)} changed from [{isCheckExciseStampActivityInUtm}] to [{!isCheckExciseStampActivityInUtm}].");
      }
      catch (Exception ex)
      {
        log.Value.Error($"Error while {nameof(SetCheckExciseStampActivityInUtm)} button: {ex.ExceptionMessages()}");
        viewManager.ShowErrorPopup(ex.Message, null);
      }
    }

    /// <summary>
    /// Включить/отключить использование фасованного пива.
    /// </summary>
    public void SetIsUsePackedBeer(IViewManager viewManager)
    {
      try
      {
        // Toggle for IsUsePackedBeer, reached from the middle entry of
        // ShowPackedBeerAlcoholOperations.
        var config = configService.Value.GetConfig();

        var menuName = config.IsUsePackedBeer ? UIResources.IsNotUsePackedBeer : UIResources.IsUsePackedBeer;
        log.Value.Info($"Pressed \"{menuName}\".");

        var isUsePackedBeer = config.IsUsePackedBeer;
        if (!viewManager.ShowOkCancelPopup(
          UIResources.EnterIsUsePackedBeer,
          isUsePackedBeer ? UIResources.ConfirmationChangeIsNotUsePackedBeer : UIResources.ConfirmationChangeIsUsePackedBeer))
        {
          return;
        }

        // Flip and save, then report by the new value, as in the other toggles.
        config.IsUsePackedBeer = !isUsePackedBeer;
        configService.Value.SaveConfig(config);
        viewManager.ShowOkPopup(UIResources.Message, config.IsUsePackedBeer ? UIResources.UsePackedBeerChanged : UIResources.NotUsePackedBeerChanged);
        log.Value.Info($"{nameof(config.IsUsePackedBeer)} changed from [{isUsePackedBeer}] to [{!isUsePackedBeer}].");
      }
      catch (Exception ex)
      {
        log.Value.Error($"Error while {nameof(SetIsUsePackedBeer)} button: {ex.ExceptionMessages()}");
        viewManager.ShowErrorPopup(ex.Message, null);
      }
    }

    /// <summary>
    /// Mark menu with four fixed entries, each opening a submenu or an info window defined in this
    /// class.
    /// </summary>
    private void ShowCommonMarkOperations(IViewManager viewManager)
    {
      try
      {
        log.Value.Info($"Pressed \"{UIResources.CommonMark}\".");

        var commonMarkMarkOperations = new List<(string Header, Action<IViewManager> Action)>
          {
            (UIResources.CateringMarkOperationsTitle, ShowCateringMarkOperations),
            (UIResources.WithdrawalOperationsTitle, WithdrawalOperations),
            (UIResources.ButtonSettingsTitle, SettingsCommonMarkOperations),
            (UIResources.SettingsInfoTitle, ShowCommonMarkSettingsInfo)
          };

        viewManager.ShowChooserPopup(
          UIResources.CommonMark,
          commonMarkMarkOperations,
          i => i.Header,
          commonMarkMarkOperations.First(),
          ButtonWidth.Double).Action?.Invoke(viewManager);
      }
      catch (Exception ex)
      {
        log.Value.Error($"Error while ShowCommonMarkOperations button: {ex.ExceptionMessages()}");
        viewManager.ShowErrorPopup(ex.Message, null);
      }
    }

    /// <summary>
    /// Catering mark submenu. Its toggle header reads IsUseCommonMark, the same flag that
    /// SetIsUseCateringMark flips.
    /// </summary>
    private void ShowCateringMarkOperations(IViewManager viewManager)
    {
      try
      {
        log.Value.Info($"Pressed \"{UIResources.CateringMarkOperationsTitle}\".");

        // Both entries are unconditional, so the menu always has two items.
        var cateringMarkOperations = new List<(string Header, Action<IViewManager> Action)>();
        AddActionToListIfNeed(
          cateringMarkOperations,
          configService.Value.GetConfig().IsUseCommonMark ? UIResources.IsNotUseCateringMark : UIResources.IsUseCateringMark,
          SetIsUseCateringMark);
        AddActionToListIfNeed(
          cateringMarkOperations,
          UIResources.DirectOsuDocumentSubmission,
          ShowDirectOsuDocumentSubmissionSettings);

        viewManager.ShowChooserPopup(
          UIResources.CateringMarkOperationsTitle,
          cateringMarkOperations,
          i => i.Header,
          cateringMarkOperations.First(),
          ButtonWidth.Double).Action?.Invoke(viewManager);
      }
      catch (Exception ex)
      {
        log.Value.Error($"Error while ShowCateringMarkOperations button: {ex.ExceptionMessages()}");
        viewManager.ShowErrorPopup(ex.Message, null);
      }
    }
    /// <summary>
    /// Withdrawal submenu with two fixed entries, both delegated to markSettingsAndOperations.
    /// </summary>
    private void WithdrawalOperations(IViewManager viewManager)
    {
      try
      {
        log.Value.Info($"Pressed \"{UIResources.WithdrawalOperationsTitle}\" DraftBeer.");

        var cateringMarkOperations = new List<(string Header, Action<IViewManager> Action)>();
        AddActionToListIfNeed(
          cateringMarkOperations,
          UIResources.WithdrawalTitle,
          markSettingsAndOperations.Withdrawal);
        AddActionToListIfNeed(
          cateringMarkOperations,
          UIResources.DocumentsInfo,
          markSettingsAndOperations.ShowWithdrawalDocuments);

        viewManager.ShowChooserPopup(
          UIResources.WithdrawalOperationsTitle,
          cateringMarkOperations,
          i => i.Header,
          cateringMarkOperations.First(),
          ButtonWidth.Double).Action?.Invoke(viewManager);
      }
      catch (Exception ex)
      {
        log.Value.Error($"Error while WithdrawalOperations button: {ex.ExceptionMessages()}");
        viewManager.ShowErrorPopup(ex.Message, null);
      }
    }

    /// <summary>
    /// Mark settings submenu. The toggle is always added first, so the list is never empty.
    /// </summary>
    private void SettingsCommonMarkOperations(IViewManager viewManager)
    {
      try
      {
        log.Value.Info($"Pressed \"{UIResources.Cheques}\" CommonMark.");

        var commonMarkMarkSettingsOperations = new List<(string Header, Action<IViewManager> Action)>();
        AddActionToListIfNeed(
          commonMarkMarkSettingsOperations,
          configService.Value.GetConfig().IsUseBeerSettingsInCommonMark ? UIResources.IsNotUseBeerSettingsInCommonMark : UIResources.IsUseBeerSettingsInCommonMark,
          SetIsUseBeerSettingsInCommonMark);
        // The INN and certificate setters are offered only while IsUseBeerSettingsInCommonMark is
        // false. With it true the menu holds just the toggle. The config is read again here,
        // separately from the header read above.
        if (!configService.Value.GetConfig().IsUseBeerSettingsInCommonMark)
        {
          AddActionToListIfNeed(
            commonMarkMarkSettingsOperations,
            UIResources.Inn,
            markSettingsAndOperations.SetChestnyZnakInnCommonMark);
          AddActionToListIfNeed(
            commonMarkMarkSettingsOperations,
            UIResources.Certificate,
            markSettingsAndOperations.SetCertificateNameCommonMark);
        }

        viewManager.ShowChooserPopup(
          UIResources.WithdrawalOperationsTitle,
          commonMarkMarkSettingsOperations,
          i => i.Header,
          commonMarkMarkSettingsOperations.First(),
          ButtonWidth.Double).Action?.Invoke(viewManager);
      }
      catch (Exception ex)
      {
        log.Value.Error($"Error while SettingsCommonMarkOperations button: {ex.ExceptionMessages()}");
        viewManager.ShowErrorPopup(ex.Message, null);
      }
    }

    /// <summary>
    /// Submenu for direct OSU document submission, with a toggle and the sales info view, both
    /// always present.
    /// </summary>
    private void ShowDirectOsuDocumentSubmissionSettings(IViewManager viewManager)
    {
      try
      {
        log.Value.Info($"Pressed \"{UIResources.ButtonSettingsTitle}\" DirectOsuDocumentSubmission.");

        var directOsuDocumentSubmissionSettingsOperations = new List<(string Header, Action<IViewManager> Action)>();
        AddActionToListIfNeed(
          directOsuDocumentSubmissionSettingsOperations,
          configService.Value.GetConfig().IsUseDirectOsuDocumentSubmission ? UIResources.IsNotUseDirectOsuDocumentSubmission : UIResources.IsUseDirectOsuDocumentSubmission,
          SetIsUseDirectOsuDocumentSubmission);
        AddActionToListIfNeed(
          directOsuDocumentSubmissionSettingsOperations,
          UIResources.Cheques,
          markSettingsAndOperations.ShowCommonMarkSalesInfo);

        viewManager.ShowChooserPopup(
          UIResources.DirectOsuDocumentSubmission,
          directOsuDocumentSubmissionSettingsOperations,
          i => i.Header,
          directOsuDocumentSubmissionSettingsOperations.First(),
          ButtonWidth.Double).Action?.Invoke(viewManager);
      }
      catch (Exception ex)
      {
        log.Value.Error($"Error while ShowDirectOsuDocumentSubmissionSettings button: {ex.ExceptionMessages()}");
        viewManager.ShowErrorPopup(ex.Message, null);
      }
    }
    /// <summary>
    /// Включить/отключить маркировку общепита.
    /// </summary>
    public void SetIsUseCateringMark(IViewManager viewManager)
    {
      try
      {
        // Toggle behind the catering mark label. The value it reads and writes is IsUseCommonMark.
        var config = configService.Value.GetConfig();

        var menuName = config.IsUseCommonMark ? UIResources.IsNotUseCateringMark : UIResources.IsUseCateringMark;
        log.Value.Info($"Pressed \"{menuName}\".");

        var isUseCommonMark = config.IsUseCommonMark;
        if (!viewManager.ShowOkCancelPopup(
          UIResources.EnterIsUseCateringMark,
          isUseCommonMark ?
            UIResources.ConfirmationChangeIsNotUseCateringMark
            : UIResources.ConfirmationChangeIsUseCateringMark))
        {
          return;
        }

        // Flip and save IsUseCommonMark, then report by the new value; this is the same flag the
        // header in ShowCateringMarkOperations reads.
        config.IsUseCommonMark = !isUseCommonMark;
        configService.Value.SaveConfig(config);
        viewManager.ShowOkPopup(UIResources.Message, config.IsUseCommonMark
          ? UIResources.UseCateringMarkChanged
          : UIResources.NotUseCateringMarkChanged);
        log.Value.Info($"{nameof(config.IsUseCommonMark)} changed from [{isUseCommonMark}] to [{!isUseCommonMark}].");
      }
      catch (Exception ex)
      {
        log.Value.Error($"Error while {nameof(SetIsUseCateringMark)} button: {ex.ExceptionMessages()}");
        viewManager.ShowErrorPopup(ex.Message, null);
      }
    }
    /// <summary>
    /// Включить/отключить прямую передачу документов в ОСУ.
    /// </summary>
    public void SetIsUseDirectOsuDocumentSubmission(IViewManager viewManager)
    {
      try
      {
        // Toggle for IsUseDirectOsuDocumentSubmission.
        var config = configService.Value.GetConfig();

        var menuName = config.IsUseDirectOsuDocumentSubmission ? UIResources.IsNotUseDirectOsuDocumentSubmission : UIResources.IsUseDirectOsuDocumentSubmission;
        log.Value.Info($"Pressed \"{menuName}\".");

        // The local named isUseCommonMark holds the old IsUseDirectOsuDocumentSubmission value,
        // not IsUseCommonMark; it drives the confirmation text, the saved value and the log line.
        var isUseCommonMark = config.IsUseDirectOsuDocumentSubmission;

        if (!viewManager.ShowOkCancelPopup(
          UIResources.EnterIsUseDirectOsuDocumentSubmission,
          isUseCommonMark
            ? UIResources.ConfirmationChangeIsNotUseDirectOsuDocumentSubmission
            : UIResources.ConfirmationChangeIsUseDirectOsuDocumentSubmission))
        {
          return;
        }

        // Flip and save, then report by the new value, in the same order as the other toggles.
        config.IsUseDirectOsuDocumentSubmission = !isUseCommonMark;
        configService.Value.SaveConfig(config);

        viewManager.ShowOkPopup(
          UIResources.Message,
          config.IsUseDirectOsuDocumentSubmission
            ? UIResources.UseDirectOsuDocumentSubmissionChanged
            : UIResources.NotUseDirectOsuDocumentSubmissionChanged);
        log.Value.Info($"{nameof(config.IsUseDirectOsuDocumentSubmission)} changed from [{isUseCommonMark}] to [{!isUseCommonMark}].");
      }
      catch (Exception ex)
      {
        log.Value.Error($"Error while {nameof(SetIsUseDirectOsuDocumentSubmission)} button: {ex.ExceptionMessages()}");
        viewManager.ShowErrorPopup(ex.Message, null);
      }
    }

    public void SetIsUseBeerSettingsInCommonMark(IViewManager viewManager)
    {
      try
      {
        // Toggle for IsUseBeerSettingsInCommonMark. The next time SettingsCommonMarkOperations
        // opens, its INN and certificate entries appear only if this flag ends up false.
        var config = configService.Value.GetConfig();

        var menuName = config.IsUseBeerSettingsInCommonMark
          ? UIResources.IsNotUseBeerSettingsInCommonMark
          : UIResources.IsUseBeerSettingsInCommonMark;
        log.Value.Info($"Pressed \"{menuName}\".");

        var isUseBeerSettingsInCommonMark = config.IsUseBeerSettingsInCommonMark;
        if (!viewManager.ShowOkCancelPopup(
          UIResources.EnterIsUseBeerSettingsInCommonMark,
          isUseBeerSettingsInCommonMark
            ? UIResources.ConfirmationChangeIsNotUseBeerSettingsInCommonMark
            : UIResources.ConfirmationChangeIsUseBeerSettingsInCommonMark))
        {
          return;
        }

        // Flip, save, report, log. Previously false saves true and shows
        // UseBeerSettingsInCommonMarkChanged.
        config.IsUseBeerSettingsInCommonMark = !isUseBeerSettingsInCommonMark;
        configService.Value.SaveConfig(config);
        viewManager.ShowOkPopup(
          UIResources.Message,
          config.IsUseBeerSettingsInCommonMark
            ? UIResources.UseBeerSettingsInCommonMarkChanged
            : UIResources.NotUseBeerSettingsInCommonMarkChanged);
        log.Value.Info($"{nameof(config.IsUseBeerSettingsInCommonMark)} changed from [{isUseBeerSettingsInCommonMark}] to [{!isUseBeerSettingsInCommonMark}].");
      }
      catch (Exception ex)
      {
        log.Value.Error($"Error while {nameof(SetIsUseBeerSettingsInCommonMark)} button: {ex.ExceptionMessages()}");
        viewManager.ShowErrorPopup(ex.Message, null);
      }
    }

    /// <summary>
    /// Opens a read-only summary of the mark settings built from the current config.
    /// </summary>
    public void ShowCommonMarkSettingsInfo(IViewManager viewManager)
    {
      try
      {
        log.Value.Info($"Pressed \"{UIResources.SettingsInfoTitle}\".");
        var config = configService.Value.GetConfig();
        windowsShower.Value.Show(
          new ViewModels.Settings.CommonMark.CommonMarkSettingsInfoViewModel(
            config.ToCommonMarkViewModel()));
      }
      catch (Exception ex)
      {
        log.Value.Error($"Error while {nameof(ShowCommonMarkSettingsInfo)} button: {ex.ExceptionMessages()}");
        viewManager.ShowErrorPopup(ex.Message, null);
      }
    }

    /// <summary>
    /// Releases the menu registration handle. CompositeDisposable disposes its items once, ignores
    /// repeated Dispose calls, and disposes at once anything added after it has been disposed.
    /// </summary>
    public void Dispose()
    {
      subscriptions.Dispose();
    }
  }
}
