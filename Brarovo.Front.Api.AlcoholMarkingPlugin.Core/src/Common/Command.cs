/*
 * Adapts a parameterless Action to the command contract; the command parameter is accepted but
 * ignored.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common;

public sealed class Command : CommandBase
{
    private readonly Action action;

    /// <param name="action">Действие для команды</param>
    /// <exception cref="ArgumentNullException"></exception>
    public Command(Action action)
    {
        this.action = action ?? throw new ArgumentNullException(nameof(action));
    }

    public override void Execute(object parameter)
    {
        // The parameter is discarded, so the action runs the same way for any value, including
        // null.
        this.action.Invoke();
    }
}
