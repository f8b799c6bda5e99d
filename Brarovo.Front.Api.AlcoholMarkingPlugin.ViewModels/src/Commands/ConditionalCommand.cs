using System;
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Commands
{
    /// <summary>
    /// Command that can invoke only when its CanExecute delegate return true 
    /// </summary>
    internal sealed class ConditionalCommand : ICommand
    {
        private readonly Action execute;

        private readonly Func<bool> canExecute;
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="execute">Execute delegate</param>
        /// <param name="canExecute">CanExecute delegate</param>
        public ConditionalCommand(Action execute, Func<bool> canExecute)
        {
            // Both delegates are required, so CanExecute and Execute never need null checks.
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute ?? throw new ArgumentNullException(nameof(canExecute));
        }

        public event EventHandler CanExecuteChanged;
        
        /// <summary>
        /// The parameter is ignored; only the delegate decides.
        /// </summary>
        public bool CanExecute(object parameter) => canExecute();

        public void Execute(object parameter)
        {
            // Rechecked here, so a call made while the state says no does nothing even if the UI
            // did not refresh.
            if (canExecute())
            {
                execute();
            }
        }

        /// <summary>
        /// Raise CanExecuteChanged event
        /// </summary>
        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
