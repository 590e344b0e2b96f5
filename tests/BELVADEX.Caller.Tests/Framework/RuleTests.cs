/*
 * Pins down pure helper rules with fixed inputs: ID card parsing, great-circle distance, city
 * codes, pinyin, hashing and Base64, and the call-platform signature and authorization helpers
 * built from CallConfig settings.
 */
using System;
using System.IO;
using BELVADEX.Caller.Framework;
using BELVADEX.Caller.Framework.BasicEnum;
using BELVADEX.Caller.Framework.BasicModels;
using BELVADEX.Caller.Framework.Caller;
using BELVADEX.Caller.Framework.Random;
using BELVADEX.Caller.Framework.ShanSong;
using BELVADEX.Caller.Framework.UU;
using BELVADEX.Caller.Framework.Utils;
using Xunit;

namespace BELVADEX.Caller.Tests.Framework
{
    public class RuleTests : FrameworkTest
    {
        [Fact]
        public void IdCardGivesSexBirthdayPlaceAgeAndStarSign()
        {
            // In the 18-digit number, digits 7 to 14 give 19491231 and the 17th digit, 2, is even,
            // so female; in the 15-digit number, digits 7 to 12 give 670401, read as 1967, and the
            // last digit, 1, is odd, so male.
            string id18 = "11010519491231002X", id15 = "130503670401001";
            Assert.Equal(GenderEnum.女, IDCardHelper.GetSexByIdCard(id18));
            Assert.Equal(GenderEnum.男, IDCardHelper.GetSexByIdCard(id15));
            // An empty number gives 不明 rather than throwing.
            Assert.Equal(GenderEnum.不明, IDCardHelper.GetSexByIdCard(""));
            Assert.Equal(new DateTime(1949, 12, 31), IDCardHelper.GetBirthdayByIdCard(id18));
            Assert.Equal(new DateTime(1967, 4, 1), IDCardHelper.GetBirthdayByIdCard(id15));
            // The first two digits give the region: 11 is 北京 and is passed back as the code, 13 is
            // 河北省.
            Assert.Equal("北京", IDCardHelper.GetNativeByIdCard(id18, out string code));
            Assert.Equal("11", code);
            Assert.Equal("河北省", IDCardHelper.GetNativeProvinceByIdCard(id15, out code));
            // An unknown region code gives an empty name.
            Assert.Equal("", IDCardHelper.GetNativeProvinceByIdCard("99", out code));
            // 31 December falls in 摩羯座 and 1 April in 白羊座.
            Assert.Equal("摩羯座", IDCardHelper.GetConstellationByIdCard(id18));
            Assert.Equal("白羊座", IDCardHelper.GetConstellationByIdCard(id15));
            // Age counts whole years: a birthday exactly 30 years ago gives 30, one a day later
            // gives 29.
            Assert.Equal(30, IDCardHelper.CalculateAgeCorrect(DateTime.Now.Date.AddYears(-30)));
            Assert.Equal(29, IDCardHelper.CalculateAgeCorrect(DateTime.Now.Date.AddYears(-30).AddDays(1)));
        }

        [Fact]
        public void DistanceIsGreatCircleKilometresRoundedToFourPlaces()
        {
            // One degree of longitude on the equator gives 6378.137 × π / 180 = 111.3195 km after
            // rounding to four places.
            Assert.Equal(111.3195, GPSHelper.GetDistance(0, 0, 0, 1));
            Assert.Equal(0, GPSHelper.GetDistance("30.25", "120.15", "30.25", "120.15"));
            var a = new Coordinates { Latitude = "30.259244", Longitude = "120.148757" };
            var b = new Coordinates { Latitude = "30.246027", Longitude = "120.210792" };
            // Distance is symmetric; the Coordinates overload is checked to three places, about
            // 6.144 km.
            Assert.Equal(GPSHelper.GetDistance(a, b), GPSHelper.GetDistance(b, a));
            Assert.Equal(6.144, GPSHelper.GetDistance(a, b), 3);
        }

        [Fact]
        public void CityCodesMatchExactNamesOnly()
        {
            Assert.Equal("110100", CityCodeConverter.ToCode("北京"));
            Assert.Equal("330101", CityCodeConverter.ToCode("杭州"));
            Assert.Equal("341001", CityCodeConverter.ToCode("黄山市"));
            // Names match exactly: 黄山市 is a key with its suffix, but 北京市 is not, and null gives an
            // empty code.
            Assert.Equal("", CityCodeConverter.ToCode("北京市"));
            Assert.Equal("", CityCodeConverter.ToCode(null));
        }

        [Fact]
        public void PinYinOfCommonCharacters()
        {
            // Pinyin comes back upper case with the tone as a trailing digit.
            Assert.Equal("ZHONG1", PinYinConverter.GetPinYin('中'));
            Assert.Equal('B', PinYinConverter.FirstPinYin('北'));
            Assert.True(PinYinConverter.IsChineseChar('京'));
            Assert.False(PinYinConverter.IsChineseChar('A'));
        }

        [Fact]
        public void HashesCodesAndRandomNumbers()
        {
            // Utility and UUHepler give lower-case hex MD5; Md5Utils gives upper case.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Utility.MD5Encrypt("abc"));
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", UUHepler.MD5("abc"));
            Assert.Equal("8C18F2E57F935418BC816A31BBB65128", Md5Utils.MD5("闪送"));
            // Base64 works on the UTF-8 bytes of the text, so 订 alone encodes as 6K6i.
            Assert.Equal("6K6i5Y2VMTIz", Base64._.Encode("订单123"));
            Assert.Equal("订单123", Base64._.Decode("6K6i5Y2VMTIz"));
            Assert.Equal("2024-01-02 03:04:05", Utility.ConvertDateTime(new DateTime(2024, 1, 2, 3, 4, 5)));
            Assert.Matches("^[0-9]{6}$", Utility.GetRandNumber(6));
            // A recharge order number is 21 digits.
            Assert.Matches("^[0-9]{21}$", MyRandom.GetRandomRechargeOrderNumber());
            var time = new DateTime(2024, 1, 2, 3, 4, 5);
            // The signature is upper-case MD5 of account sid, auth token and the yyyyMMddHHmmss
            // time; the authorization is Base64 of sid, colon and the same time.
            Assert.Equal(Utility.MD5Encrypt(CallConfig.AccountSid + CallConfig.AuthToken + "20240102030405").ToUpper(), CallConfig.GetSigParameter(time));
            Assert.Equal(CallConfig.AccountSid + ":20240102030405", Base64._.Decode(CallConfig.GetAuthorization(time)));
            string xml = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Xml", "message.xml");
            // File2ByteArray must return the whole file, byte for byte.
            Assert.Equal(File.ReadAllBytes(xml), IOHelper.File2ByteArray(xml));
            Assert.Contains("{0}", MessageHelper.GetMessageContent("captcha", "content"));
        }
    }
}
