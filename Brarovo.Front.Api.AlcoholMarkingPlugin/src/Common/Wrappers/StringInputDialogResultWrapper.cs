/*
 * Supplies a StringInputDialogResult allocated without running constructors, paired with a Result
 * string kept on the wrapper itself. Create sets that string and returns the wrapper as its
 * interface type.
 */
using System.Runtime.Serialization;
using Brarovo.Front.Api.Data.View;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common.Wrappers {
    /// <inheritdoc />
    public sealed class StringInputDialogResultWrapper : IStringInputDialogResultWrapper
    {
        private readonly StringInputDialogResult _instance;

        /// <inheritdoc />
        public StringInputDialogResultWrapper()
        {
            _instance = (StringInputDialogResult) FormatterServices.GetUninitializedObject(typeof(StringInputDialogResult));
        }

        /// <inheritdoc />
        public StringInputDialogResult Original => _instance;

        /// <inheritdoc />
        public string Result { get; set; }

        /// <summary>
        /// Создать класс <see cref="StringInputDialogResult" /> с параметрами по умолчанию
        /// </summary>
        public static IStringInputDialogResultWrapper Create(string result = null)
        {
            // Create() with no argument leaves Result null. Original keeps its default field
            // values either way, since nothing here writes to it.
            var instance = new StringInputDialogResultWrapper
            {
                Result = result
            };

            return instance;
        }
    }
}
