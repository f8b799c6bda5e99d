/*
 * Extends PostResultWrapper with an ErrorResult allocated without constructors and a Message
 * string held on the wrapper. The base constructor runs first and allocates its own PostResult, so
 * Original and Origin are two distinct objects.
 */
using System.Runtime.Serialization;
using Brarovo.Front.Api.Data.Device.Results;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Wrappers
{
    /// <inheritdoc cref="PostResultWrapper"/>
    public sealed class ErrorResultWrapper : PostResultWrapper
    {
        private readonly ErrorResult _errorInstance;

        /// <inheritdoc />
        public ErrorResultWrapper()
        {
            _errorInstance = (ErrorResult) FormatterServices.GetUninitializedObject(typeof(ErrorResult));
        }

        /// <inheritdoc />
        public ErrorResult Origin => _errorInstance;

        /// <summary>
        /// Сообщение
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Создает класс <see cref="ErrorResultWrapper"/> с указанным сообщением
        /// </summary>
        public static ErrorResultWrapper Create(string message = null)
        {
            // With no argument, Message is null.
            return new ErrorResultWrapper
            {
                Message = message
            };
        }
    }
}
