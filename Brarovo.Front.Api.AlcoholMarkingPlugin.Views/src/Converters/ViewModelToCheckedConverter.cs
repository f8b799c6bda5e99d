using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Converters
{
    /// <summary>
    /// Конвертер для установки переключателей в зависимости от вьюмодели.
    /// </summary>
    public sealed class ViewModelToCheckedConverter : IValueConverter
    {
        /// <summary>
        /// Преобразует вьюмодель в bool значение переключателя
        /// </summary>
        /// <param name="value">Вьюмодель</param>
        /// <param name="targetType">Ожидаемый тип</param>
        /// <param name="parameter">Тип, в соответствии с которым работает конвертер</param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // обрабатываем только известные типы
            // в остальных случаях не трогаем значение
            if (value == null || Equals(value, DependencyProperty.UnsetValue))
            {
                // UnsetValue makes the binding use its FallbackValue or the target's default, so a
                // missing view model leaves the option unset rather than unchecked.
                return DependencyProperty.UnsetValue;
            }

            // The parameter must be a Type. Instances of derived types also count as a match.
            return ((Type)parameter).IsInstanceOfType(value);
        }

        public object ConvertBack(object value, Type targetTypes, object parameter, CultureInfo culture)
        {
            // One-way only.
            throw new NotSupportedException();
        }
    }
}
