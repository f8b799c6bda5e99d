namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Managers
{
    /// <summary>
    /// OrderOpen is 0 and the default value. Reordering members changes their numeric values.
    /// </summary>
    public enum ValidationScenario
    {
        OrderOpen,
        OrderChanged,
        NavigatingToPayment,
        OrderExit
    }
}
