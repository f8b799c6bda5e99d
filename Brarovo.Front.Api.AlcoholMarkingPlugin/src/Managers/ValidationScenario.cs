namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Managers
{
    /// <summary>
    /// OrderOpen is 0 and the default value. Reordering members changes their numeric values.
    /// The names after OrderExit are the validator's names for the same scenarios.
    /// </summary>
    public enum ValidationScenario
    {
        OrderOpen,
        OrderChanged,
        NavigatingToPayment,
        OrderExit,

        AddingItem = OrderChanged,
        ChangingItem = OrderChanged,
        CookVoltageStarted = NavigatingToPayment
    }
}
