using System;
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Commands
{
    /// <summary>
    /// Runs a window view model's action, when canExecute allows it, and then closes that view
    /// model's window. The view model is the action's target (an instance method of it).
    /// </summary>
    internal sealed class ExitWindowAfterExecutingCommand : ICommand
    {
        private readonly Action execute;

        private readonly Func<bool> canExecute;

        public ExitWindowAfterExecutingCommand(Action execute, Func<bool> canExecute = null)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute ?? (() => true);
        }

        /// <summary>
        /// WPF asks again whenever its input changes, so a canExecute that reads the view model's
        /// state is re-evaluated without the view model raising anything.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <summary>
        /// The parameter is ignored; only the delegate decides.
        /// </summary>
        public bool CanExecute(object parameter) => canExecute();

        public void Execute(object parameter)
        {
            if (!canExecute())
            {
                return;
            }

            execute();
            (execute.Target as BaseWindowViewModelBase)?.CloseWindow();
        }
    }
}
