/*
 * Opens plugin UI as modal WPF windows and standard file dialogs, each owned by the host
 * front-end's main window. The constructor finds the single running host process and keeps its
 * main window handle; construction fails if that lookup fails. Each Show or dialog call starts a
 * background STA thread, runs the UI on it and joins it, so the caller blocks until the user
 * closes the window or dialog. While a window is open, its instance and dispatcher are held in
 * fields that FindWindowResource and the view model's close action use.
 */
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Dependencies;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Threading;
using WinFormsDialogResult = System.Windows.Forms.DialogResult;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views
{
    /// <summary>
    /// Предоставляет возможность окрывать вью, представляющий UI для плагина.
    /// </summary>
    public sealed class WindowsShower : IWindowsShower
    {
        /// <summary>
        /// Process name without extension, as Process.GetProcessesByName expects it.
        /// </summary>
        private const string BraratroFrontNetProcessName = "braratroFront.Net";

        /// <summary>
        /// Host main window handle, set once in the constructor and used as owner for every window
        /// and dialog.
        /// </summary>
        private readonly IntPtr? braratroFrontWindow;

        /// <summary>
        /// Holds a window only while ShowDialog runs in EntryPoint; it is null before and after, so
        /// FindWindowResource throws then.
        /// </summary>
        private BraratroPluginWindow window;

        /// <summary>
        /// Dispatcher of the thread showing the window; the close action goes through it so
        /// window.Close runs on that thread whichever thread calls the action.
        /// </summary>
        private Dispatcher windowDispatcher;

        private readonly IWindowsShowerDependencies deps;

        /// <summary>
        /// The log is resolved on first use; the process lookup can already use it when it fails.
        /// </summary>
        public WindowsShower(IWindowsShowerDependencies deps)
        {
            this.deps = deps;
            // Throws PluginCustomUiException unless exactly one host process runs, so a
            // constructed instance always holds a handle value.
            braratroFrontWindow = TryFindBraratroFrontWindow();
        }

        private void EntryPoint(Object viewModelObj)
        {
            if (braratroFrontWindow is null) throw new InvalidOperationException($"{nameof(braratroFrontWindow)} not found.");

            var viewModel = viewModelObj as IWindowViewModelBase ?? throw new InvalidOperationException($"{nameof(viewModelObj)} has invalid type {viewModelObj.GetType()}.");

            windowDispatcher = Dispatcher.CurrentDispatcher;
            // Each call runs on a new thread with its own dispatcher, so the logging handler is
            // attached per call.
            Dispatcher.CurrentDispatcher.UnhandledException += (sender, e) =>
                deps.Log.Value.Error("Unhandled exception in the UI thread", e.Exception);

            window = new BraratroPluginWindow { DataContext = viewModel };

            // Only view models of this kind get a close callback and a Loaded notification; any
            // other view model is shown as is.
            if (viewModel is IBaseWindowViewModelBase baseWindowViewModel)
            {
                baseWindowViewModel.SetCloseBaseWindowAction(() =>
                    windowDispatcher.Invoke(window.Close));

                window.Loaded += (sender, args) =>
                    baseWindowViewModel.OnWindowLoaded();
            }

            // Makes the WPF window owned by the host's native window; the helper object is not
            // needed after the Owner is set.
            var _ = new WindowInteropHelper(window)
            {
                Owner = braratroFrontWindow.Value
            };

            // Blocks this thread, pumping its dispatcher, until the window closes.
            window.ShowDialog();

            window = null;

            // Shuts down the dispatcher created for this thread once the window is gone.
            Dispatcher.CurrentDispatcher.InvokeShutdown();
        }

        /// <summary>
        /// Открыть окно.
        /// </summary> 
        /// <param name="viewModel">ViewModel для окна</param>
        public void Show(IWindowViewModelBase viewModel)
        {
            if (!braratroFrontWindow.HasValue) return;

            // WPF windows need an STA thread; IsBackground keeps it from holding the process open,
            // and Join makes Show return only after the window closes.
            var t = new Thread(EntryPoint) { IsBackground = true };
            t.SetApartmentState(ApartmentState.STA);
            t.Start(viewModel);
            t.Join();
        }

        /// <summary>
        /// Показать стандартный диалог открытия файла.
        /// </summary> 
        /// <param name="filter">Строка фильтра для открытия файлов, например: "Text files (*.txt)|*.txt|Graphics Interchange Format (*.gif)|*.gif"</param>
        /// <returns>Полный путь открытого файла, если файл выбран и нажата кнопка открыть. Иначе возвращает null.</returns> 
        public string GetPathFromStandardOpenFileDialog(string filter = null)
        {
            if (!braratroFrontWindow.HasValue) return null;

            string inputFile = null;

            // inputFile is written on the dialog thread and read only after Join returns.
            var t = new Thread(() =>
            {
                if (braratroFrontWindow is null) throw new InvalidOperationException($"{nameof(braratroFrontWindow)} not found.");

                Dispatcher.CurrentDispatcher.UnhandledException += (sender, e) =>
                    deps.Log.Value.Error("Unhandled exception in the UI thread", e.Exception);

                var inputOfflineCodesFileDialog = new OpenFileDialog
                {
                    CheckFileExists = true,
                    CheckPathExists = true,
                    Filter = filter
                };

                // Any result other than OK, for example Cancel, leaves inputFile null, and null is
                // returned.
                if (inputOfflineCodesFileDialog.ShowDialog(new WindowWrapper(braratroFrontWindow.Value)) == WinFormsDialogResult.OK)
                {
                    inputFile = inputOfflineCodesFileDialog.FileName;
                }
            })
            { IsBackground = true };

            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            t.Join();

            return inputFile;
        }

        /// <summary>
        /// Получить ресурс из окна.
        /// </summary> 
        /// <param name="key">Ключ ресурса в файла (например Buttons.ActionButtonStyle).</param>
        /// <returns>Ресурс в виде объекта, если ресурс не найден, то возвращает <c>null</c></returns> 
        /// <exception cref="InvalidOperationException">Выбрасывается, если окно не создано.</exception> 
        public object FindWindowResource(object key)
        {
            if (window is null) throw new InvalidOperationException("Window is null");

            // A missing key gives null, as the summary states.
            return window.Resources[key];
        }

        private IntPtr? TryFindBraratroFrontWindow()
        {
            var processes = Process.GetProcessesByName(BraratroFrontNetProcessName);

            // Zero matches and several matches both fail: for two running copies, the count 2 is
            // logged and the constructor throws.
            if (processes.Length != 1)
            {
                deps.Log.Value.Error($"There are {processes.Length} processes with name {BraratroFrontNetProcessName}.{Environment.NewLine}{UIResources.PluginCannotShowCustomUi}");
                throw new PluginCustomUiException(UIResources.PluginCannotShowCustomUi);
            }

            return processes.Single().MainWindowHandle;
        }
    }
}
