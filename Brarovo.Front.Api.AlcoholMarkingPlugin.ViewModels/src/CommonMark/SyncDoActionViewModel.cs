using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Dependencies;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.CommonMark;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.CommonMark
{
    /// <summary>
    /// Window that runs an action once it has loaded, showing waitMessage (or the progress the
    /// action reports) while it runs, and closes when it succeeds. A failure shows errorMessage
    /// with its cause and lets the user run the action again; with closeOnError the window closes
    /// instead and the failed ActionTask is left to the caller.
    /// </summary>
    public sealed class SyncDoActionViewModel : WindowViewModelBase<ISyncDoActionViewModel>, ISyncDoActionViewModel
    {
        private readonly string errorMessage;
        private readonly Func<Action<string>, Task> action;
        private readonly string waitMessage;
        private readonly bool closeOnError;
        private readonly ISyncDoActionViewModelDependencies deps;
        private volatile bool isWindowClosed;
        private string message;
        private bool canDoAction;

        /// <summary>The action runs off the window's thread, so the wait message stays responsive.</summary>
        public SyncDoActionViewModel(string title, string errorMessage, Action action, string waitMessage)
            : this(title, errorMessage, _ => Task.Run(action), waitMessage)
        {
        }

        /// <summary>The action gets a callback that shows a progress message in the window.</summary>
        public SyncDoActionViewModel(string title, string errorMessage, Func<Action<string>, Task> action, string waitMessage,
            bool closeOnError = false, ISyncDoActionViewModelDependencies deps = null)
        {
            Title = title;
            this.errorMessage = errorMessage;
            this.action = action;
            this.waitMessage = waitMessage;
            this.closeOnError = closeOnError;
            this.deps = deps ?? new SyncDoActionViewModelDependencies();
            DoActionCommand = new Command(DoAction);
        }

        public override string Title { get; set; }

        public string Message
        {
            get => message;
            set
            {
                if (message == value) return;
                message = value;
                RaisePropertyChanged(nameof(Message));
            }
        }

        public bool CanDoAction
        {
            get => canDoAction;
            private set
            {
                if (canDoAction == value) return;
                canDoAction = value;
                RaisePropertyChanged(nameof(CanDoAction));
            }
        }

        public ICommand DoActionCommand { get; }

        /// <summary>The last run of the action; null while the window has not started it.</summary>
        public Task ActionTask { get; private set; }

        public override void OnWindowLoaded() => DoAction();

        /// <summary>
        /// The caller marks the window closed once Show has returned, so a run still going on no
        /// longer closes or updates it.
        /// </summary>
        public void MarkWindowClosed() => isWindowClosed = true;

        private void DoAction()
        {
            Message = waitMessage;
            CanDoAction = false;
            try
            {
                ActionTask = action(m => Message = m);
            }
            catch (Exception e)
            {
                ActionTask = Task.FromException(e);
            }

            ActionTask.ContinueWith(OnActionFinished, TaskScheduler.Default);
        }

        private void OnActionFinished(Task task)
        {
            if (isWindowClosed) return;
            if ((task.IsFaulted || task.IsCanceled) && !closeOnError)
            {
                var e = task.Exception?.Flatten().InnerExceptions.FirstOrDefault() ?? new TaskCanceledException(task);
                deps.Log.Value.Error($"Error while {Title}: {e.ExceptionMessages()}");
                Message = $"{errorMessage}{Environment.NewLine}{e.Message}";
                CanDoAction = true;
                return;
            }

            CloseBaseWindowAction?.Invoke();
        }
    }
}
