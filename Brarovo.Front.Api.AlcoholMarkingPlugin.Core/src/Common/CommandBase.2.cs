/*
 * Base for the plugin's commands: subclasses supply Execute, while CanExecute always returns true
 * and CanExecuteChanged discards every subscriber, so bound controls are never disabled.
 */
using System;
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common
{
    public abstract class CommandBase : ICommand
    {
        public abstract void Execute(object parameter);

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }
    }
}
