using System;
using System.Linq;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Helpers
{
    /// <summary>
    /// Working with feature of code of bottle
    /// </summary>
    public class BarcodeHelper : IBarcodeHelper
    {
        private enum Ean
        {
            EightLength = 8,
            TwelveLength = 12,
            ThirteenLength = 13,
            FourteenLength = 14,
        }
        
        /// <summary>
        /// Only the length of an excise stamp is checked, 68 or 150 characters; its content is not.
        /// </summary>
        private enum ExciseStamp
        {
            SixtyEightLength = 68,
            HundredFiftyLength = 150,
        }

        /// <summary>
        /// GS1 application identifiers: 01 prefixes the 14-digit GTIN and 21 the serial number.
        /// </summary>
        private const string CodeOfGtinMark = "01";
        private const string CodeOfSerial = "21";
        public const int LengthOfGtinMark = 14;
        public const int LengthOfGtinMarkWithoutLeadingZero = 13;

        /// <summary>
        /// In GS1 DataMatrix, GS ends a variable-length field such as the serial number.
        /// </summary>
        public const char SeparatorMark = (char)29; //<GS> - group separator
        public const char Gtin14FirstSymbol = '0';

        /// <summary>
        /// Getting identification code.
        /// </summary>
        /// <param name="mark">Mark code.</param>
        /// <returns>Code of good.</returns>
        public string GetIdentificationCodeFromMarkCode(string mark)
        {
            if (mark == null)
            {
                throw new ArgumentNullException(nameof(mark));
            }

            // Computed first but checked after the prefix, so a bad prefix is reported before a
            // missing separator.
            var markCodeHasSeparatorMark = mark.Any(c => c == SeparatorMark);

            string gtin;
            if (!CheckMarkPrefix(mark, out gtin))
            {
                throw new BarcodeException(string.Format(UIResources.BarcodeHelperGetGTINErrorFormat, mark));
            }

            if (!markCodeHasSeparatorMark)
            {
                throw new BarcodeException(string.Format(UIResources.BarcodeHelperGetGSSymbolErrorFormat, mark));
            }

            // The serial starts at index 18: "01" (2) + GTIN (14) + "21" (2).
            var startOfSerialNumber = CodeOfGtinMark.Length + LengthOfGtinMark + CodeOfSerial.Length;
            // The search starts at index 20, so the serial is at least two characters. If no GS
            // follows, IndexOf returns -1 and Substring throws ArgumentOutOfRangeException instead
            // of BarcodeException.
            var lengthOfSerialNumber = mark.IndexOf(SeparatorMark, startOfSerialNumber + CodeOfSerial.Length) - startOfSerialNumber;
            var serialNumber = mark.Substring(startOfSerialNumber, lengthOfSerialNumber);

            // Rebuilds 01+GTIN+21+serial and drops any groups after the separator.
            var result = CodeOfGtinMark + gtin + CodeOfSerial + serialNumber;
            return result;
        }

        /// <summary>
        /// Get GTIN from code
        /// </summary>
        /// <param name="mark">Mark code</param>
        /// <returns></returns>
        public string GetGtinFromMarkCode(string mark)
        {
            if (mark == null)
            {
                throw new ArgumentNullException(nameof(mark));
            }

            var markCodeHasSeparatorMark = mark.Any(c => c == SeparatorMark);

            string gtin;
            if (!CheckMarkPrefix(mark, out gtin))
            {
                throw new BarcodeException(string.Format(UIResources.BarcodeHelperGetGTINErrorFormat, mark));
            }

            if (!markCodeHasSeparatorMark)
            {
                throw new BarcodeException(string.Format(UIResources.BarcodeHelperGetGSSymbolErrorFormat, mark));
            }

            return gtin;
        }

        /// <summary>
        /// Checking code on availability excise stamps.
        /// </summary>
        /// <param name="mark">String with code of mark</param>
        /// <returns></returns>
        public bool IsExciseStampValid(string mark)
        {
            if (mark == null)
            {
                throw new ArgumentNullException(nameof(mark));
            }

            switch (mark.Length)
            {
                case (int)ExciseStamp.SixtyEightLength:
                case (int)ExciseStamp.HundredFiftyLength:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Checking code on availability of EAN.
        /// </summary>
        /// <param name="mark">Mark code.</param>
        /// <returns><c>true</c> if: number length is 8, 12, 13 or 14 symbols; all symbols are digits; check digit is valid; <c>false</c> otherwise.</returns>
        public bool IsEanValid(string mark)
        {
            if (mark == null)
            {
                throw new ArgumentNullException(nameof(mark));
            }

            switch (mark.Length)
            {
                case (int)Ean.EightLength:
                case (int)Ean.TwelveLength:
                case (int)Ean.ThirteenLength:
                case (int)Ean.FourteenLength:
                    break;
                default:
                    return false;
            }

            // char.IsDigit also accepts non-ASCII decimal digits, which the check-digit arithmetic
            // reads as ASCII offsets.
            if (!mark.All(char.IsDigit))
            {
                return false;
            }

            return IsEanCheckDigitValid(mark);
        }

        /// <summary>
        /// Проверить корректность последнего символа в штриз-коде. Контрольная цифра изделия
        /// (последнее цифровое знак штриз кода) совпадает с проверяемым числом.
        /// </summary>
        /// <param name="ean">Номер EAN</param>
        /// <returns><c>true</c>, если контрольная цифра изделия совпадает с проверяемым числом; <c>false</c>, если не совпадает.</returns>
        private static bool IsEanCheckDigitValid(string ean)
        {
            int sum = 0;

            // Weights alternate 3,1,3 leftward from the digit before the check digit, so the rule
            // works for 8, 12, 13 and 14 digits alike. For 4006381333931 the sum is 89, giving
            // (10-9)%10 = 1.
            int weight = 3;

            for (var index = ean.Length - 2; index >= 0; index--)
            {
                sum = sum + (ean[index] - '0') * weight;
                weight = weight == 3 ? 1 : 3;
            }

            // The outer % 10 maps a sum ending in 0 to a check digit of 0, not 10.
            int checkDigit = (10 - sum % 10) % 10;

            return checkDigit == ean[ean.Length - 1] - '0';
        }

        /// <summary>
        /// Method to check correctness of data read from DataMatrix mark according to structure of GS1.
        /// </summary>
        /// <param name="mark"></param>
        /// <param name="gtin">GTIN</param>
        /// <returns></returns>
        public bool CheckMarkPrefix(string mark, out string gtin)
        {
            gtin = null;

            // At least 18 characters: "01", 14 digits and "21". This also keeps the indexing below
            // in range.
            if (mark.Length < 4 + LengthOfGtinMark) return false;

            // Check first 2 symbols
            if (mark[0] != '0') return false;
            if (mark[1] != '1') return false;

            // Check next 14 symbols (gtin)
            for (var index = 2; index < 2 + LengthOfGtinMark; index++)
            {
                if (!char.IsDigit(mark[index])) return false;
            }

            // Check next 2 symbols
            if (mark[2 + LengthOfGtinMark] != '2') return false;
            if (mark[3 + LengthOfGtinMark] != '1') return false;

            gtin = mark.Substring(2, LengthOfGtinMark);

            return true;
        }

        /// <summary>
        /// Adding leading zero if needed.
        /// </summary>
        /// <param name="code">Code.</param>
        /// <returns>Code with leading zero.</returns>
        public string AddLeadingZeroToGtinIfNeed(string code)
        {
            // Only exactly 13 characters get a leading zero; any other length is returned
            // unchanged.
            var needAddLeadingZeroToCode = code.Length == LengthOfGtinMarkWithoutLeadingZero;
            return !needAddLeadingZeroToCode ? code : ('0' + code);
        }
        
        /// <summary>
        /// Проверить GTIN маркировки товара БАД на соответствие условиям:
        /// - условия количества цифр
        /// - все символы цифры
        /// </summary>
        /// <param name="gtin">
        /// GTIN маркировки товара БАД
        /// </param>
        /// <returns>
        /// <c>true</c> если GTIN маркировки товара БАД соответствует всем условиям
        /// <c>false</c> если GTIN маркировки товара БАД какому-то условию не отвечает  
        /// </returns>
        public bool IsGtinValid(string gtin)
        {
            // Accepts 13 or 14 digits; the check digit is not verified.
            var isValid = !string.IsNullOrEmpty(gtin) &&
                          gtin.All(char.IsDigit) &&
                          (gtin.Length == LengthOfGtinMark - 1 || gtin.Length == LengthOfGtinMark);

            return isValid;
        }

        /// <summary>
        /// Отфильтровать входное значение, проверить его на соответствие условиям и попытаться 
        /// привести к нужному виде со всеми необходимыми дополнениями
        /// </summary>
        /// <param name="code">
        /// Входное значение из штриз-кода
        /// </param>
        /// <param name="normalizedGtin">
        /// Приведенный GTIN
        /// </param>
        /// <returns>
        /// <c>true</c> если GTIN маркировки товара БАД соответствует всем условиям и приведен
        /// к нужному виду. Значение записано в <paramref name="normalizedGtin"/>
        /// <c>false</c> если GTIN маркировки товара БАД какому-то условию не отвечает  
        /// </returns>
        public bool TryGetNormalizedGtin(string code, out string normalizedGtin)
        {
            normalizedGtin = null;

            if (string.IsNullOrEmpty(code))
                return false;

            // Non-digits are dropped first, so "4-600000-000017" becomes 13 digits and then
            // "04600000000017".
            var numericOnlyString = new string(code.Where(char.IsDigit).ToArray());

            // Проверка с точки зрения формата данных перед добавление префикса для 13 символьного GTIN
            if (!IsGtinValid(numericOnlyString))
                return false;

            // Приведение GTIN к формату с префиксами
            normalizedGtin = AddLeadingZeroToGtinIfNeed(numericOnlyString);

            // Проверка правильного размера GTIN после добавления префикса для 13 символьного GTIN
            return normalizedGtin.Length == LengthOfGtinMark;
        }
    }
}
