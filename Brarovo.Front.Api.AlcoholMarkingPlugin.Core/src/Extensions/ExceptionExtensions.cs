using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Extensions
{
    /// <summary>
    /// Кастомные расширения для обработки ошибок
    /// </summary>
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Рекурсивное раскрытие ошибки, чтобы перебрать все неймспейсы и достать всю подноготную
        /// </summary>
        /// <param name="exception">Ошибка</param>
        /// <returns>Развернутое сообщение об ошибке</returns>
        public static string ExceptionMessages(this Exception exception)
        {
            // A null exception throws instead of returning an empty string.
            if (exception == null) throw new ArgumentNullException(nameof(exception));
            // Exception.ToString already includes inner exceptions, so each nested level is
            // printed again for every outer level. Parts are joined by two spaces.
            return (exception.InnerException == null)
                ? exception.ToString()
                : exception + "  " + ExceptionMessages(exception.InnerException);
        }

        /// <summary>
        /// The text the host's excise-stamp check put in the exception for the user; null when it
        /// gave none.
        /// </summary>
        public static string GetFrontMarkCheckUserMessage(this Brarovo.Front.Api.Exceptions.EgaisDataException exception) =>
            string.IsNullOrWhiteSpace(exception.Message) ? null : exception.Message;
    }
}
