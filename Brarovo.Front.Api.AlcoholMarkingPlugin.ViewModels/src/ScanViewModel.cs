/*
 * Waits for a scan reported by the front's plugin notifications and hands the result to the
 * closeAndDisposeScan callback. Scan start and failure notifications toggle IsScanningCode for the
 * view; a completed scan passes the trimmed data, Skip passes an empty string and Close passes
 * null. When the callback returns true the notification subscriptions are disposed; when it
 * returns false they stay active and the window keeps waiting for another scan.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;
using System;
using System.Reactive.Disposables;
using System.Windows.Input;
using JetBrains.Annotations;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Dependencies;
using Brarovo.Front.Api.Data.Device;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels
{
  public sealed class ScanViewModel : WindowViewModelBase<IScanViewModel>, IScanViewModel
  {
    private readonly IScanViewModelDependencies deps;
    private CompositeDisposable subscriptions;
    private string message;
    private bool isShowSkip;
    private bool isScanningCode;
    private string customSkipMessage;
    private readonly Func<string, bool> closeAndDisposeScan;

    public override string Title { get; set; }

    public string Message
    {
      get => message;
      set
      {
        if (message == value)
        {
          return;
        }

        message = value;
        RaisePropertyChanged(nameof(Message));
      }
    }

    public bool IsShowSkip
    {
      get => isShowSkip;
      set
      {
        if (value == isShowSkip)
        {
          return;
        }
        isShowSkip = value;
        RaisePropertyChanged(nameof(IsShowSkip));
      }
    }
    
    public bool IsScanningCode
    {
      get => isScanningCode;
      set
      {
        if (value == isScanningCode)
        {
          return;
        }
        isScanningCode = value;
        RaisePropertyChanged(nameof(IsScanningCode));
      }
    }

    public string CustomSkipMessage
    {
      get => customSkipMessage;
      set
      {
        if (value == customSkipMessage)
        {
          return;
        }
        customSkipMessage = value;
        RaisePropertyChanged(nameof(CustomSkipMessage));
      }
    }
    
    public ICommand CloseCommand { get; }
    public ICommand SkipCommand { get; }

    /// <summary>
    /// Builds the default dependency set and passes it to the other constructor, which takes the
    /// dependencies as a parameter.
    /// </summary>
    public ScanViewModel(string title, string message,
      Func<string, bool> closeAndDisposeScan, bool isShowSkip = false, string customSkipMessage = null)
      : this(title, message, closeAndDisposeScan, new ScanViewModelDependencies(), isShowSkip, customSkipMessage)
    {
    }
    
    public ScanViewModel(string title, string message,
      Func<string, bool> closeAndDisposeScan, IScanViewModelDependencies deps,
      bool isShowSkip = false, string customSkipMessage = null)
    {
      this.deps = deps;
      Title = title;
      Message = message;
      IsShowSkip = isShowSkip;
      CustomSkipMessage = customSkipMessage;
      this.closeAndDisposeScan = closeAndDisposeScan;
      
      // closeAndDisposeScan may be null, in which case Close and Skip only log.
      CloseCommand = new Command(() =>
      {
        deps.Log.Value.Info("Closing scan...");
        if (closeAndDisposeScan != null)
        {
          if (closeAndDisposeScan.Invoke(default))
          {
            Dispose();
          }
        }
      });

      SkipCommand = new Command(() =>
      {
        deps.Log.Value.Info("Skipping scan...");
        if (closeAndDisposeScan != null)
        {
          if (closeAndDisposeScan.Invoke(string.Empty))
          {
            Dispose();
          }
        }
      });

      // All three subscriptions sit in one CompositeDisposable, so a single Dispose ends them
      // together.
      subscriptions = new CompositeDisposable
      {
        deps.PluginNotifications.Value.CardScanning
          .Subscribe(_ =>
          {
            IsScanningCode = true;
            deps.Log.Value.Info("Received notification from Front, scanning started!");
          }),
        deps.PluginNotifications.Value.CardScanned.Subscribe(Scanned),
        deps.PluginNotifications.Value.CardScanningFailed
          .Subscribe(_ =>
          {
            IsScanningCode = false;
            deps.Log.Value.Warn("Received notification from Front, scanning failed!");
          })
      };
    }

    internal bool Scanned([NotNull] CardScannedEventArgs e)
    {
      // Cleared before the callback, so the scanning indicator goes off whether or not the data is
      // accepted.
      IsScanningCode = false;

      deps.Log.Value.Info($"Received notification from Front, scanned data: '{e.Data}'");

      if (closeAndDisposeScan != null)
      {
        // Strips trailing newline characters and then surrounding whitespace, e.g. "ABC\r\n"
        // becomes "ABC"; null data stays null and reaches the callback like a Close.
        if (closeAndDisposeScan.Invoke(e.Data?.Trim('\n').Trim('\r').Trim()))
        {
          Dispose();
        }
      }
      
      return false;
    }

    /// <inheritdoc />
    public void Dispose()
    {
      // Stops all three notification streams; CompositeDisposable ignores repeated Dispose calls,
      // so a second accepting callback does not fail here.
      subscriptions?.Dispose();
    }
  }
}
