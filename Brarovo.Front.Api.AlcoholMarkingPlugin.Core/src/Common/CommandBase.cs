/*
 * Common base for the commands: subclasses supply Execute, while every command reports itself as
 * always executable.
 */
using System;
using System.Windows.Input;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;

public abstract class CommandBase : ICommand
{
    public abstract void Execute(object? parameter);

    public bool CanExecute(object? parameter)
    {
        return true;
    }

    /// <summary>
    /// Handlers are discarded on subscribe, so listeners are never notified.
    /// </summary>
    public event EventHandler? CanExecuteChanged
    {
        add { }
        remove { }
    }
}
