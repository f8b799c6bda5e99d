namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Common
{
    /// <summary>
    /// Digit of HH:MM that the next pressed number fills. Entry goes HourFirst, HourSecond,
    /// MinuteFirst, MinuteSecond, NotSelected by subtracting one, so the values descend in that order.
    /// </summary>
    public enum HourMinuteDigit
    {
        NotSelected = 0,
        MinuteSecond = 1,
        MinuteFirst = 2,
        HourSecond = 3,
        HourFirst = 4,
    }
}
