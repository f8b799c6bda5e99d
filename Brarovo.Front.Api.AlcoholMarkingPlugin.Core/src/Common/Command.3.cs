/*
 * Adapts a parameterless Action to the command contract; Execute ignores its parameter and simply
 * runs the action supplied at construction.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common
{
    public sealed class Command : CommandBase
    {
        private readonly Action action;

        public Command(Action action)
        {
            this.action = action ?? throw new ArgumentNullException(nameof(action));
        }

        public override void Execute(object parameter)
        {
            action();
        }
    }
}
