using System;
using System.Collections.Generic;
using System.Windows.Input;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ViewModels.Interfaces.AllowedDateTimeWeekSalesStrongAlcohol
{
    /// <summary>
    /// Интерфейс для ViewModel для отображения модального окна выбора времени разрешения продажи
    /// алкоголя в определенное время
    /// </summary>
    public interface IAllowedDateTimeWeekSalesStrongAlcoholViewModel : IWindowViewModelBase<IAllowedDateTimeWeekSalesStrongAlcoholViewModel>
    {
        /// <summary>
        /// Команда для сохранения результата и закрытия окна
        /// </summary>
        ICommand SaveResultCommand { get; }

        /// <summary>
        /// Результат пользовательский данных: словарь соответствия дня недели и введенного значения
        /// </summary>
        Dictionary<DayOfWeek, StartEndTimeSpanConfigModel> Result { get; }

        /// <summary>
        /// Команда для выбора начального времени
        /// </summary>
        ICommand SelectStartTimeCommand { get; }

        /// <summary>
        /// Команда для выбора конечного времени
        /// </summary>
        ICommand SelectEndTimeCommand { get; }

        /// <summary>
        /// Выбраны ли все дни
        /// </summary>
        bool IsAllDaysChecked { get; }

        /// <summary>
        /// Время начала для всех дней
        /// </summary>
        string AllDaysStart { get; }

        /// <summary>
        /// Время окончания для всех дней
        /// </summary>
        string AllDaysEnd { get; }

        /// <summary>
        /// Время начала в понедельник
        /// </summary>
        TimeSpan MondayStart { get; }

        /// <summary>
        /// Время окончания в понедельник
        /// </summary>
        TimeSpan MondayEnd { get; }

        /// <summary>
        /// Время начала во вторник
        /// </summary>
        TimeSpan TuesdayStart { get; }

        /// <summary>
        /// Время окончания во вторник
        /// </summary>
        TimeSpan TuesdayEnd { get; }

        /// <summary>
        /// Время начала в среду
        /// </summary>
        TimeSpan WednesdayStart { get; }

        /// <summary>
        /// Время окончания в среду
        /// </summary>
        TimeSpan WednesdayEnd { get; }

        /// <summary>
        /// Время начала в четверг
        /// </summary>
        TimeSpan ThursdayStart { get; }

        /// <summary>
        /// Время окончания в четверг
        /// </summary>
        TimeSpan ThursdayEnd { get; }

        /// <summary>
        /// Время начала в пятницу
        /// </summary>
        TimeSpan FridayStart { get; }

        /// <summary>
        /// Время окончания в пятницу
        /// </summary>
        TimeSpan FridayEnd { get; }

        /// <summary>
        /// Время начала в субботу
        /// </summary>
        TimeSpan SaturdayStart { get; }

        /// <summary>
        /// Время окончания в субботу
        /// </summary>
        TimeSpan SaturdayEnd { get; }

        /// <summary>
        /// Время начала в воскресенье
        /// </summary>
        TimeSpan SundayStart { get; }

        /// <summary>
        /// Время окончания в воскресенье
        /// </summary>
        TimeSpan SundayEnd { get; }
    }
}
