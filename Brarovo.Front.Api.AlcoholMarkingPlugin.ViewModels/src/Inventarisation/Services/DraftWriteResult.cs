namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation.Services
{
    /// <summary>
    /// Результат попытки записать черновик с проверкой владения замком.
    /// </summary>
    internal enum DraftWriteResult
    {
        /// <summary>
        /// Only Written means the draft was saved; every other value means it was not.
        /// </summary>
        Written,
        /// <summary>
        /// The lock belongs to someone else now, so this terminal must not overwrite the draft.
        /// </summary>
        LockLost,
        NoConnection,
        Failed
    }
}
