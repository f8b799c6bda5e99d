using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Views.Common.Keyboard
{
    internal static class NumpadCaret
    {
        // Если каретка в начале непустого текста, она переносится в конец текста.
        internal static int AfterTextReplaced(int caretIndex, int textLength)
        {
            if (caretIndex == 0 && textLength > 0)
            {
                return textLength;
            }

            return caretIndex;
        }

        // Ожидаемая позиция каретки ограничивается диапазоном [0, textLength].
        internal static int AfterKeyTyped(int expectedCaretIndex, int textLength)
        {
            return Math.Max(0, Math.Min(expectedCaretIndex, textLength));
        }
    }
}
