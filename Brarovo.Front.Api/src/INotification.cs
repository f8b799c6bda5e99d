/*
 * Contract for subscribing handlers that turn T values into TResult.
 */
using System;
using Brarovo.Front.Api.Attributes.JetBrains;

namespace Brarovo.Front.Api {
    /// <summary>
    /// Variance is legal because the handler parameter flips Func's own variance.
    /// </summary>
    public interface INotification<out T, in TResult> {

        [NotNull]
        IDisposable Subscribe([NotNull] Func<T, TResult> handler);
        
    }
}
