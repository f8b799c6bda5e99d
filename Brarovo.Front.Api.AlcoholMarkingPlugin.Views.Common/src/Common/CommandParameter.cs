/*
 * ICommand that always reports it can execute and passes the parameter straight to the supplied
 * action. CanExecuteChanged is never raised here.
 */
using System;
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Common
{
    public class CommandParameter : ICommand
    {
        private readonly Action<object> execute;
        
        /// <inheritdoc />
        public event EventHandler CanExecuteChanged;

        public CommandParameter(Action<object> execute)
        {
            this.execute = execute;
        }

        /// <inheritdoc />
        public bool CanExecute(object parameter) => true;

        /// <inheritdoc />
        public void Execute(object parameter) => execute(parameter);
    }
}
