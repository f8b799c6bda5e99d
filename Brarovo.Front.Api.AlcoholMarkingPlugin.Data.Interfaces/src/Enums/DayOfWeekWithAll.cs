namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces.Enums
{
    /// <summary>
    /// AllDays takes 0, so Monday to Saturday share DayOfWeek numbers, but Sunday is 7 rather than
    /// 0. Convert with ToDayOfWeek, which rejects AllDays.
    /// </summary>
    public enum DayOfWeekWithAll
    {
        /// <summary>
        /// Все дни недели.
        /// </summary>
        AllDays,

        /// <summary>
        /// Идентификатор понедельника.
        /// </summary>
        Monday,

        /// <summary>
        /// Идентификатор вторника.
        /// </summary>
        Tuesday,

        /// <summary>
        /// Идентификатор среды.
        /// </summary>
        Wednesday,

        /// <summary>
        /// Идентификатор четверга.
        /// </summary>
        Thursday,

        /// <summary>
        /// Идентификатор пятницы.
        /// </summary>
        Friday,

        /// <summary>
        /// Идентификатор субботы.
        /// </summary>
        Saturday,

        /// <summary>
        /// Идентификатор воскресенья.
        /// </summary>
        Sunday
    }
}
