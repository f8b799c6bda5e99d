namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Inventarisation.Services
{
    /// <summary>
    /// Результат записи состояния экрана инвентаризации в черновик: чем закончилась попытка и какая операция с черновиком выполнялась.
    /// </summary>
    internal readonly record struct DraftWriteOutcome(DraftWriteResult Result, string Operation);
}
