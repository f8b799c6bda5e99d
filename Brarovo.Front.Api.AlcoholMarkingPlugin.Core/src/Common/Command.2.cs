/*
 * Adapts an Action<T> to the command contract, casting the command parameter to T on each
 * execution.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;

public sealed class Command<T> : CommandBase
{
    private readonly Action<T> action;

    /// <param name="action">Действие для команды</param>
    /// <exception cref="ArgumentNullException"></exception>
    public Command(Action<T> action)
    {
        this.action = action ?? throw new ArgumentNullException(nameof(action));
    }

    public override void Execute(object parameter)
    {
        // A parameter of a mismatched type throws InvalidCastException, and null fails when T is a
        // value type.
        this.action.Invoke((T)parameter);
    }
}
