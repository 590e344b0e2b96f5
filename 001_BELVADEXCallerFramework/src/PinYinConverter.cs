/*
 * Turns single Chinese characters into pinyin with the Microsoft PinYinConverter library, and
 * always takes the first listed reading.
 */
namespace BELVADEX.Caller.Framework
{
    using Microsoft.International.Converters.PinYinConverter;
    using BELVADEX.Caller.Framework.BasicModels;

    public static class PinYinConverter
    {
        public static char FirstPinYin(char chineseChar)
        {
            Microsoft.International.Converters.PinYinConverter.ChineseChar ch = new Microsoft.International.Converters.PinYinConverter.ChineseChar(chineseChar);
            // Returns the first letter of that reading, so "ZHONG1" gives 'Z'.
            return ch.Pinyins[0][0];
        }

        public static string GetPinYin(char chineseChar)
        {
            Microsoft.International.Converters.PinYinConverter.ChineseChar ch = new Microsoft.International.Converters.PinYinConverter.ChineseChar(chineseChar);
            string pinYin = ch.Pinyins[0];
            // When the config flag is true and the reading ends in a tone digit, the digit is
            // dropped, so "ZHONG1" becomes "ZHONG".
            if (ConfigService.SearchTextPinYinPhoneticSymbol && char.IsDigit(pinYin[pinYin.Length - 1]))
            {
                pinYin = pinYin.Substring(0, pinYin.Length - 1);
            }
            return pinYin;
        }

        public static bool IsChineseChar(char ch)
        {
            return Microsoft.International.Converters.PinYinConverter.ChineseChar.IsValidChar(ch);
        }
    }
}
