/*
 * Adapts an Action<T> to the command contract; Execute casts the untyped parameter to T, so an
 * argument of another type throws InvalidCastException.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Common
{
    public sealed class Command<T> : CommandBase
    {
        private readonly Action<T> action;

        public Command(Action<T> action)
        {
            this.action = action ?? throw new ArgumentNullException(nameof(action));
        }

        public override void Execute(object parameter)
        {
            action((T) parameter);
        }
    }
}
