using System;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Helpers
{
    internal class BarcodeHelper : IBarcodeHelper
    {
        /// <summary>
        /// Код GTIN Марки недерегулируемого товара
        /// </summary>
        private const string CodeOfGtinMark = "01";

        /// <summary>
        /// Код Серии Марки недерегулируемого товара
        /// </summary>
        private const string CodeOfSerial = "21";

        /// <summary>
        /// Размер поля GTIN недерегулируемого товара в штрихкоде
        /// </summary>
        public const int LengthOfGtinMark = 14;

        public const int LengthOfGtinMarkWithoutLeadingZero = 13;

        /// <summary>
        /// Разделитель полей Марки \d29
        /// </summary>
        public const char SeparatorMark = '\u001D';

        public const char Gtin14FirstSymbol = '0';

        private enum Ean
        {
            EightLength = 8,
            TwelveLength = 12,
            ThirteenLength = 13,
            FourteenLength = 14
        }

        private enum ExciseStamp
        {
            // Код акцизной марки как составная часть кода нанесенной на товар маркировки
            SixtyEightLength = 68,
            // Код акцизной марки как составная часть кода по ГОСТ 34388-2018
            HundredFiftyLength = 150
        }

        /// <summary>
        /// Получить идентификационный код маркируемого товара по коду марки
        /// </summary>
        /// <param name="mark">Код марки</param>
        /// <returns>Идентификационный код маркируемого товара</returns>
        /// <exception cref="BarcodeException">Исключение</exception>
        public string GetIdentificationCodeFromMarkCode(string mark)
        {
            if (mark == null)
            {
                throw new ArgumentNullException(nameof(mark));
            }

            // Есть такие, которые
            // 0104603552044864211Dznz\u009292EE95\u001d93w7UN1aB+33iCfndf+t4PYvdSuq2/97WJMqXFP5TYXa8=
            // не содержат символ-разделитель полей и соответственно спецсимвол конца кода FNC1.

            bool containsGsSymbol = mark.Any(c => c == SeparatorMark);

            if (!CheckMarkPrefix(mark, out string gtin)) throw new BarcodeException(string.Format(UIResources.BarcodeHelperGetGTINErrorFormat, mark));
            if (!containsGsSymbol) throw new BarcodeException(string.Format(UIResources.BarcodeHelperGetGSSymbolErrorFormat, mark));

            // The serial value starts at index 18, right after "01", 14 digits and "21".
            int startIndexOfSerialValue = CodeOfGtinMark.Length + LengthOfGtinMark + CodeOfSerial.Length;

            // The separator search starts two characters into the serial, so it always holds at
            // least two characters. If no GS follows that point, IndexOf returns -1, the length
            // goes negative and Substring throws.
            int lengthOfSerial = mark.IndexOf(SeparatorMark, startIndexOfSerialValue + CodeOfSerial.Length) - startIndexOfSerialValue;

            string valueOfSerial = mark.Substring(startIndexOfSerialValue, lengthOfSerial);

            return string.Join(
                /* separator: */string.Empty,
                /* values: */ CodeOfGtinMark, // Код (индикатор) Идентификатора применения GTIN
                               gtin,                      // GTIN
                               CodeOfSerial,              // Код (индикатор) Идентификатора применения серии
                               valueOfSerial);            // Значение серийного номера
        }

        /// <summary>
        /// Получить идентификационный код маркируемого товара по коду марки
        /// </summary>
        /// <param name="mark">Код марки</param>
        /// <returns>Идентификационный код маркируемого товара</returns>
        /// <exception cref="BarcodeException">Исключение</exception>
        public string GetGtinFromMarkCode(string mark)
        {
            if (mark == null)
            {
                throw new ArgumentNullException(nameof(mark));
            }

            // Есть такие, которые
            // 0104603552044864211Dznz\u009292EE95\u001d93w7UN1aB+33iCfndf+t4PYvdSuq2/97WJMqXFP5TYXa8=
            // не содержат символ-разделитель полей и соответственно спецсимвол конца кода FNC1.

            bool containsGsSymbol = mark.Any(c => c == SeparatorMark);

            if (!CheckMarkPrefix(mark, out string gtin)) throw new BarcodeException(string.Format(UIResources.BarcodeHelperGetGTINErrorFormat, mark));
            if (!containsGsSymbol) throw new BarcodeException(string.Format(UIResources.BarcodeHelperGetGSSymbolErrorFormat, mark));

            return gtin;
        }

        /// <summary>
        /// Является ли код акцизной марки корректным
        /// </summary>
        /// <param name="mark">Код марки</param>
        /// <returns>Корректность кода акцизной марки</returns>
        public bool IsExciseStampValid(string mark)
        {
            if (mark == null)
            {
                throw new ArgumentNullException(nameof(mark));
            }

            var markLength = mark.Length;

            // Only the two excise-stamp lengths are accepted; the content is not checked.
            return markLength == (int)ExciseStamp.SixtyEightLength || markLength == (int)ExciseStamp.HundredFiftyLength;
        }

        /// <summary>
        /// Является ли код Ean корректным
        /// </summary>
        /// <param name="mark">Код марки</param>
        /// <returns>Корректность кода Ean</returns>
        public bool IsEanValid(string mark)
        {
            if (mark == null)
            {
                throw new ArgumentNullException(nameof(mark));
            }

            var markLength = mark.Length;

            // Accepts 1 to 14 characters that parse as a long. TryParse also allows a sign and
            // surrounding whitespace.
            return (markLength > 0 && markLength <= LengthOfGtinMark && long.TryParse(mark, out _));
        }

        /// <summary>
        /// Checks only the fixed shape: "01", 14 digits, "21". The gtin output is null when this
        /// returns false.
        /// </summary>
        public bool CheckMarkPrefix(string mark, out string gtin)
        {
            gtin = null;

            // Для акцизных марок префикс начинается не с GS1,
            // а сразу с GTIN
            // например, TH3023800AYXZ3083AAYXZ5VCOZOIABSZDY73QDC43ISTSJF4V3MS
            if (mark.Length < CodeOfGtinMark.Length + LengthOfGtinMark + CodeOfSerial.Length) return false;
            if (mark[0] != '0') return false;
            if (mark[1] != '1') return false;
            for (int i = 2; i < 16; i++)
            {
                if (!char.IsDigit(mark[i])) return false;
            }
            if (mark[16] != '2') return false;
            if (mark[17] != '1') return false;

            gtin = mark.Substring(2, LengthOfGtinMark);

            return true;
        }

        /// <summary>
        /// Pads a 13-character code to 14 with a leading '0'; codes of any other length are
        /// returned unchanged.
        /// </summary>
        public string AddLeadingZeroToGtinIfNeed(string code)
        {
            if (code.Length != LengthOfGtinMarkWithoutLeadingZero)
            {
                return code;
            }

            return $"{Gtin14FirstSymbol}" + code;
        }
    }
}
