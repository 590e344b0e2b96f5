using System;
using System.Linq;
using BELVADEX.Caller.Framework;
using BELVADEX.Caller.Framework.Caller;
using BELVADEX.Caller.Framework.ShanSong;
using BELVADEX.Caller.Framework.ShanSong.Models;
using BELVADEX.Caller.Framework.UU;
using BELVADEX.Caller.Framework.UU.Models.Internal;
using BELVADEX.Caller.Framework.Utils;
using Newtonsoft.Json;
using Xunit;

namespace BELVADEX.Caller.Tests.Framework
{
    [Collection("stand-ins")]
    public class RemoteServiceTests : FrameworkTest
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own tick count, used as
        /// the origin id and as the outbox search text.
        /// </summary>
        private readonly string id = DateTime.Now.Ticks.ToString();

        [Fact]
        public void UUQuotesByDistanceThenOrdersAndCancels()
        {
            // The destination address carries '+' and '&', which must survive form encoding; the
            // detail check further down expects the same text back.
            var price = UUHepler.OrderPrice(id, "甲地", "", "30.280859", "120.161208", "文一路1+2号&3幢", "", "30.253964", "120.222292", "杭州市", "0", null, "1");
            Assert.Equal("0000", price.Code);
            Assert.Equal(6.59, double.Parse(price.Distance), 2);
            Assert.Equal("18.00", price.Price);
            var order = UUHepler.OrderRaise(id, price.Token, price.Price, price.Balance, "李四", "13900000002", "", "");
            Assert.Equal(id, order.OrderId);
            Assert.Equal("文一路1+2号&3幢", UUHepler.OrderDetail(order.OrderCode).ToAddress);
            Assert.Equal("0000", UUHepler.OrderCancel(order.OrderCode, "test").Code);
            // After the cancel, the same detail call is expected to report the order as cancelled.
            Assert.Equal("订单已取消", UUHepler.OrderDetail(order.OrderCode).StateMsg);
            Assert.NotEqual("0000", UUHepler.OrderRaise(id, "bad-token", "1", "1", "", "", "", "").Code);
            // a reply is trusted only when its sign matches its fields
            Assert.False(UUHepler.VerifySign(new OrderCancelResponseModel { return_code = "ok", order_code = order.OrderCode }, "0"));
            // "139" plus the last 8 digits of the tick count gives an 11-digit mobile unique to
            // this run.
            string mobile = "139" + id.Substring(id.Length - 8);
            UUHepler.BindApply(mobile);
            string code = StandIns.Outbox(mobile).Last().Split('：').Last();
            Assert.StartsWith("UU", UUHepler.BindSubmit(mobile, code));
        }

        [Fact]
        public void ShanSongCalculatesSavesAndCancels()
        {
            var sender = new SendAddressRequestModel { addr = "甲地", lat = "30.280859", lng = "120.161208" };
            var receiver = new ReceiverAddressRequestModel { addr = "乙地", lat = "30.253964", lng = "120.222292" };
            var calc = ShanSongHelper.calc(id, "文件", 8, "", "", receiver, sender);
            Assert.Equal(26m, calc.data.amount);
            string iss = ShanSongHelper.save(id, "文件", 8, "", "", receiver, sender).data;
            // A saved order is expected at status "20", and at "60" once cancelled.
            Assert.Equal("20", ShanSongHelper.info(id, iss).data.orderStatus);
            Assert.Equal("OK", ShanSongHelper.cancel(id, iss).status);
            Assert.Equal("60", ShanSongHelper.info(id, iss).data.orderStatus);
            // Cancelling an order number that was never saved answers "ER" instead of "OK".
            Assert.Equal("ER", ShanSongHelper.cancel(id, "other").status);
        }

        [Fact]
        public void MaskNumberIsTheSameForTheSamePair()
        {
            // Posts a raw mask-number apply request and returns only the number from the reply.
            string Apply(string a, string b) => JsonConvert.DeserializeObject<MaskNumberApplyResponse>(RequestHelper.GetResponse(CallConfig.BaseUrl + "/maskNumber/apply",
                JsonConvert.SerializeObject(new MaskNumberApplyRequest(CallConfig.AppId, a, b) { validTime = CallConfig.DefaultTime }))).resp.maskNumber;
            string mask = Apply("13800000001", "13900000002");
            Assert.Matches("^170[0-9]{8}$", mask);
            // Repeating a pair is expected to give the same number back, and changing one party to
            // give a different one.
            Assert.Equal(mask, Apply("13800000001", "13900000002"));
            Assert.NotEqual(mask, Apply("13800000001", "13900000003"));
        }

        [Fact]
        public void SmsAndMailLandInTheOutbox()
        {
            // The captcha text is formatted with id so that exactly one outbox entry can be picked
            // out by it.
            string captcha = string.Format(MessageHelper.GetMessageContent("captcha", "content"), id);
            Assert.True(SMS.Instance.SendSMS("13800000001", captcha, true));
            Assert.Contains("\tSMS\t13800000001\t", StandIns.Outbox(id).Single());
            Assert.NotEmpty(DescrptionHelper.GetDescrptionContent("RechargeDescrption", "content"));
            MailHelper.Send("noreply@example.com", "pwd", "127.0.0.1", new[] { "ops@example.com" }, "日报" + id, "今日订单3单");
            // The outbox line carries the channel, the recipient, then the subject and body joined
            // by a space.
            Assert.Contains("\tMail\tops@example.com\t日报" + id + " 今日订单3单", StandIns.Outbox("日报" + id).Single());
        }
    }
}
