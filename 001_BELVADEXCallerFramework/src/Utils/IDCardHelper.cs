/*
 * Derives gender, birth date, age, native region, birth province and star sign from a 15- or
 * 18-character identity card number by reading fixed character positions. Each public method takes
 * the raw string and falls back to a neutral value (GenderEnum.不明, DateTime.Now or an empty
 * string) on null or empty input. Age is built on the birth-date parser, and the two region
 * lookups match the first two characters against the NativePlace lists.
 */
using System;
using BELVADEX.Caller.Framework.BasicEnum;
using BELVADEX.Caller.Framework.Utils;
using System.Collections.Generic;
using System.Linq;

namespace BELVADEX.Caller.Framework.Utils
{
    public class IDCardHelper
    {
        /// <summary>
        /// 根据身份证号获取性别
        /// </summary>
        /// <param name="identityCard"></param>
        /// <returns></returns>
        public static GenderEnum GetSexByIdCard(string identityCard)
        {
            // Null or empty input returns 不明 before any substring is taken.
            if (string.IsNullOrEmpty(identityCard))
                return GenderEnum.不明;
            string sex = "";
            // For 18 characters, indices 14 to 16 are the three digits before the final character;
            // for 15 characters, they are the last three. Any other length leaves sex empty, so
            // the result is 不明.
            if (identityCard.Length == 18)//新身份证处理
            {
                sex = identityCard.Substring(14, 3);
            }
            if (identityCard.Length == 15)//旧身份证处理
            {
                sex = identityCard.Substring(12, 3);
            }
            if (sex == "")
                return GenderEnum.不明;
            // The parity of the three-digit number equals the parity of its last digit: "123"
            // gives 123, which is odd, so 男; "124" gives 女.
            if ((int.Parse(sex) % 2) == 0)
            {
                return GenderEnum.女;
            }
            else
            {
                return GenderEnum.男;
            }
        }
        /// <summary>
        /// 根据身份证号获取出生日期
        /// </summary>
        /// <param name="identityCard"></param>
        /// <returns></returns>
        public static DateTime GetBirthdayByIdCard(string identityCard)
        {
            // DateTime.Now is the fallback here and below, so an unusable card yields an age of 0
            // from GetAgeByIdCard.
            if (string.IsNullOrEmpty(identityCard))
                return DateTime.Now;
            string birthday = "";
            if (identityCard.Length == 18)//新身份证处理
            {
                // Indices 6 to 13 hold yyyyMMdd, so "19900315" there becomes "1990-03-15".
                birthday = identityCard.Substring(6, 4) + "-" + identityCard.Substring(10, 2) + "-" + identityCard.Substring(12, 2);
            }
            if (identityCard.Length == 15)//旧身份证处理
            {
                // A 15-character card holds only a two-digit year, so "900315" at indices 6 to 11
                // becomes "1990-03-15".
                birthday = "19" + identityCard.Substring(6, 2) + "-" + identityCard.Substring(8, 2) + "-" + identityCard.Substring(10, 2);
            }
            DateTime birthdate;
            // Any other length leaves birthday empty, and TryParse also rejects values such as
            // month 13; both cases return the current time.
            if (DateTime.TryParse(birthday, out birthdate))
                return birthdate;
            return DateTime.Now;
        }
        /// <summary>
        /// 根据身份证号获取籍贯
        /// </summary>
        /// <param name="identityCard"></param>
        /// <returns></returns>
        public static string GetNativeByIdCard(string identityCard, out string code)
        {
            string code1;
            string itemTitle = "";
            if (string.IsNullOrEmpty(identityCard))
            {
                code = "";
                return itemTitle;
            }
            // The region code is set in the out parameter even when no list entry matches.
            code1 = identityCard.Substring(0, 2);
            code = code1;
            // The first matching entry wins and its title is trimmed; no match returns an empty
            // string.
            List<CodeTitle> items = NativePlace.Natives.Where(o => o.Code == code1).ToList();
            if (items.Count > 0)
                itemTitle = items[0].Title.Trim();
            return itemTitle;
        }

        /// <summary>
        /// 根据身份证号获取出生省份
        /// </summary>
        /// <param name="identityCard"></param>
        /// <returns></returns>
        public static string GetNativeProvinceByIdCard(string identityCard, out string code)
        {
            string province;
            string itemTitle = "";
            if (string.IsNullOrEmpty(identityCard))
            {
                code = "";
                return itemTitle;
            }
            province = identityCard.Substring(0, 2);
            code = province;
            // Same lookup as GetNativeByIdCard, but against NativePlace.Provinces.
            List<CodeTitle> items = NativePlace.Provinces.Where(o => o.Code == province).ToList();
            if (items.Count > 0)
                itemTitle = items[0].Title.Trim();
            return itemTitle;
        }
        /// <summary>
        /// 根据身份证号获取年龄
        /// </summary>
        /// <param name="identityCard"></param>
        /// <returns></returns>
        public static int GetAgeByIdCard(string identityCard)
        {
            return CalculateAgeCorrect(GetBirthdayByIdCard(identityCard));
        }

        /// <summary>
        /// The year difference is reduced by one if this year's birthday has not yet come: born on
        /// June 10 and checked on June 9 twenty-four years later, the result is 23.
        /// </summary>
        public static int CalculateAgeCorrect(DateTime birthDate)
        {
            DateTime now = DateTime.Now;
            int age = now.Year - birthDate.Year;

            if (now.Month < birthDate.Month || (now.Month == birthDate.Month && now.Day < birthDate.Day))  // 当前月份小于生日月份 或者 当前月份等于生日月份 但日期小于 出生日期的 日期
                age--;

            return age;
        }

        /// <summary>
        /// 根据身份证号获取星座
        /// </summary>
        /// <param name="identityCard"></param>
        /// <returns></returns>
        public static string GetConstellationByIdCard(string identityCard)
        {
            // Only lengths 15 and 18 are read; everything else returns an empty string.
            if (string.IsNullOrEmpty(identityCard) || (identityCard.Length != 18 && identityCard.Length != 15))
                return "";
            int day;
            if (identityCard.Length == 18)
                day = Convert.ToInt32(identityCard.Substring(10, 4));
            else
                day = Convert.ToInt32(identityCard.Substring(8, 4));
            string result = "";
            if (Convert.ToInt32("0120") <= day && Convert.ToInt32("0218") >= day)
                result = "水瓶座";
            else if (Convert.ToInt32("0219") <= day && Convert.ToInt32("0320") >= day) { result = "双鱼座"; }
            else if (Convert.ToInt32("0321") <= day && Convert.ToInt32("0419") >= day) { result = "白羊座"; }
            else if (Convert.ToInt32("0420") <= day && Convert.ToInt32("0520") >= day) { result = "金牛座"; }
            else if (Convert.ToInt32("0521") <= day && Convert.ToInt32("0621") >= day) { result = "双子座"; }
            else if (Convert.ToInt32("0622") <= day && Convert.ToInt32("0722") >= day) { result = "巨蟹座"; }
            else if (Convert.ToInt32("0723") <= day && Convert.ToInt32("0822") >= day) { result = "狮子座"; }
            else if (Convert.ToInt32("0823") <= day && Convert.ToInt32("0922") >= day) { result = "处女座"; }
            else if (Convert.ToInt32("0923") <= day && Convert.ToInt32("1023") >= day) { result = "天秤座"; }
            else if (Convert.ToInt32("1024") <= day && Convert.ToInt32("1122") >= day) { result = "天蝎座"; }
            else if (Convert.ToInt32("1123") <= day && Convert.ToInt32("1221") >= day) { result = "射手座"; }
            else
                result = "摩羯座";

            return result;
        }

    }
}
