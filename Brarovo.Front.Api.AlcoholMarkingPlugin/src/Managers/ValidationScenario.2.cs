/*
 * Lists four validation scenarios, numbered 0 to 3 in declaration order since no values are given.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Managers
{
    /// <summary>
    /// Сценарии валидации
    /// </summary>
    public enum ValidationScenario
    {
        /// <summary>
        /// Value 0, so it is also the default of an unset field of this type.
        /// </summary>
        OrderOpen,
        OrderChanged,
        NavigatingToPayment,
        OrderExit
    }
}
