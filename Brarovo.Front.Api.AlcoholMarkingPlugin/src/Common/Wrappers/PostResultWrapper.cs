using System.Runtime.Serialization;
using Brarovo.Front.Api.Data.Device.Results;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Wrappers
{
    /// <inheritdoc cref="IPostResultWrapper"/>
    public class PostResultWrapper : IPostResultWrapper {
        /// <inheritdoc />
        protected PostResultWrapper()
        {
            // Sets up the shared Original for this class and its subclasses. The constructor is
            // protected, so outside code must go through Create.
            Original = (PostResult) FormatterServices.GetUninitializedObject(typeof(PostResult));
        }

        /// <summary>
        /// Реализация компонента
        /// </summary>
        public PostResult Original { get; }

        /// <summary>
        /// Создает класс <see cref="PostResultWrapper"/> с параметрами по умолчанию 
        /// </summary>
        public static PostResultWrapper Create()
        {
            // Each call returns a new, separate PostResult with default field values.
            return new PostResultWrapper();
        }
    }
}
