/*
 * Runs one console walkthrough of the framework's helpers, in order: Redis and cache, tokens,
 * push, UU and ShanSong delivery, masked numbers, reverse geocoding, mail, XML message files,
 * small converters, and a Quartz job. A local HTTP server and SMTP listener are started first from
 * app settings and stopped at the end. Push, SMS and mail output is read back from the Outbox file
 * so the sent text can be printed. Later calls in several sections reuse values returned by
 * earlier ones.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BELVADEX.Caller.Framework;
using BELVADEX.Caller.Framework.BasicEnum;
using BELVADEX.Caller.Framework.Cache;
using BELVADEX.Caller.Framework.Caller;
using BELVADEX.Caller.Framework.Push;
using BELVADEX.Caller.Framework.Quartz;
using BELVADEX.Caller.Framework.ShanSong;
using BELVADEX.Caller.Framework.ShanSong.Models;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.Framework.UU;
using BELVADEX.Caller.Framework.Utils;
using Newtonsoft.Json;
using Quartz;
using Stubs;

namespace FrameworkExample
{
    /// <summary>
    /// 示例作业：打印作业数据
    /// </summary>
    public class ExampleJob : JobBase
    {
        /// <summary>
        /// The job runs on a Quartz thread, so Main waits on this static event to learn that the
        /// job ran. It is never reset, so it only signals the first run.
        /// </summary>
        public static readonly ManualResetEventSlim Done = new ManualResetEventSlim();

        public override Task Execute(IJobExecutionContext context)
        {
            // "name" is the value supplied through UsingJobData when the job is scheduled in Main.
            Console.WriteLine("  job ran: " + context.JobDetail.JobDataMap.GetString("name"));
            Done.Set();
            return Task.CompletedTask;
        }
    }

    public static class Program
    {
        public static void Main()
        {
            var server = new StandInServer();
            // The HTTP listener starts before any section that makes network calls. The prefix
            // comes from the StandInPrefix setting.
            server.Start(ConfigurationManager.AppSettings["StandInPrefix"]);
            var smtp = new SmtpStandIn();
            // int.Parse throws if SmtpStandInPort is missing or not a number.
            smtp.Start(int.Parse(ConfigurationManager.AppSettings["SmtpStandInPort"]));

            Console.WriteLine("== Redis / CacheHelper");
            RedisHelper.InsertStringSync("example:greeting", "你好", TimeSpan.FromMinutes(1));
            Console.WriteLine("  string: " + RedisHelper.GetStringSync("example:greeting"));
            RedisHelper.SetHashSync("example:user:42", "name", "张三");
            RedisHelper.HashIncrementSync("example:user:42", "visits");
            Console.WriteLine("  hash: " + JsonConvert.SerializeObject(RedisHelper.GetHashAllSync("example:user:42")));
            int inner = -1;
            // The outer call holds the "example-order" lock for up to 5 s and returns 21 * 2 = 42.
            // The nested call on the same key runs while that lock is held, and its result is
            // printed as the default value.
            int outer = RedisHelper.OverlappingWork<int, int>("example-order", TimeSpan.FromSeconds(5), x =>
            {
                inner = RedisHelper.OverlappingWork<int, int>("example-order", TimeSpan.FromSeconds(5), y => y, 7);
                return x * 2;
            }, 21);
            Console.WriteLine($"  lock: holder got {outer}, second taker while held got {inner} (default)");
            // The entry expires after one second. The 1.5 s sleep lets it lapse, so the second
            // read prints "null" when GetCache returns null.
            CacheHelper.SetCache("example:cache", new { Name = "订单", Price = 12.5 }, TimeSpan.FromSeconds(1));
            dynamic cached = CacheHelper.GetCache("example:cache");
            Console.WriteLine($"  cache: {cached.Name} {cached.Price}");
            Thread.Sleep(1500);
            Console.WriteLine("  cache after 1.5 s: " + (CacheHelper.GetCache("example:cache") ?? "null"));

            Console.WriteLine("== Token");
            var tokens = new TokenRepository();
            // The token key is the MD5 text of a fixed string. The Add, First and Delete calls
            // that follow show the token existing and then gone.
            string key = Utility.MD5Encrypt("example-merchant-42");
            tokens.Add(new Token { Key = key, UserId = 42 });
            Console.WriteLine($"  add {key}, first -> user {tokens.First(key).UserId}");
            tokens.Delete(key);
            Console.WriteLine("  after delete, first -> " + (tokens.First(key)?.UserId.ToString() ?? "null"));

            Console.WriteLine("== Push (outbox " + Outbox.FilePath + ")");
            var push = new Push(UserTypeEnum.Client);
            // GetLinkToAppDic(3) supplies the base payload, and OrderId is added before the push.
            var dic = push.GetLinkToAppDic(3);
            dic.Add("OrderId", "20240601001");
            var devices = new List<PushDevice>
            {
                new PushDevice { PushDeviceId = "c0ffee00aa11bb22cc33dd44ee55ff66", PushType = DeviceTypeEnum.ANDROID },
                new PushDevice { PushDeviceId = "1a0018970a2b3c4d5e6", PushType = DeviceTypeEnum.Apple1 },
            };
            Console.WriteLine("  Push.PushSingle jpush msg id: " + push.PushSingle(devices, "订单待支付", "您的订单已完成，请支付", dic));
            var getui = new GeTuiPush { APPID = "exampleWorkerAppId", APPKEY = "exampleWorkerAppKey", MASTERSECRET = "exampleWorkerSecret" };
            Console.WriteLine("  GeTuiPush: " + getui.PushMessageToSingleByClientID(getui.NotificationTemplate("新订单", "附近有新订单", "{\"OrderId\":\"1\"}"), "f00dbabe00aa11bb22cc33dd44ee55ff"));
            Console.WriteLine("  JPush msg id: " + new JPush(UserTypeEnum.Worker, DeviceTypeEnum.ANDROID, true).PushSingle("190e35f7e04c1a", "抢单提醒", "有新订单可抢", new Dictionary<string, object>()));
            var outbox = File.ReadAllLines(Outbox.FilePath);
            // Prints the last three outbox lines, one for each push call above. With fewer lines,
            // the negative skip count acts as zero and all lines are printed.
            foreach (var line in outbox.Skip(outbox.Length - 3))
                Console.WriteLine("  outbox: " + line);

            Console.WriteLine("== UU");
            // OrderRaise needs this result: it reuses the OrderId, Token, Price and Balance
            // returned here. Detail and cancel then use the returned OrderCode.
            var price = UUHepler.OrderPrice("EX1001", "示例路1号", "1幢", "30.280859", "120.161208", "样板街2号", "2单元", "30.253964", "120.222292", "杭州市", "0", null, "1");
            Console.WriteLine($"  price {price.Code}: {price.Price} yuan for {price.Distance} km, token {price.Token}");
            var raise = UUHepler.OrderRaise(price.OrderId, price.Token, price.Price, price.Balance, "李四", "13900000002", "易碎", "");
            Console.WriteLine($"  order {raise.Code}: {raise.OrderCode} for {raise.OrderId}");
            var detail = UUHepler.OrderDetail(raise.OrderCode);
            Console.WriteLine($"  detail: {detail.StateMsg}, {detail.FromAddress} -> {detail.ToAddress}, {detail.Price} yuan");
            Console.WriteLine("  cancel: " + UUHepler.OrderCancel(raise.OrderCode, "不需要了").Code);
            Console.WriteLine("  bind apply: " + UUHepler.BindApply("13800000001"));
            // The code is taken after the last full-width colon '：' on the newest outbox line, so
            // BindApply's message must be the last one written.
            string vcode = File.ReadAllLines(Outbox.FilePath).Last().Split('：').Last();
            Console.WriteLine($"  bind submit with {vcode}: openid " + UUHepler.BindSubmit("13800000001", vcode));
            Console.WriteLine("  bind cancel: " + UUHepler.BindCancel());

            Console.WriteLine("== ShanSong");
            var sender = new SendAddressRequestModel { addr = "示例路1号", city = "杭州市", lat = "30.280859", lng = "120.161208", mobile = "13800000001", name = "王五" };
            var receiver = new ReceiverAddressRequestModel { addr = "样板街2号", city = "杭州市", lat = "30.253964", lng = "120.222292", mobile = "13900000002", name = "赵六" };
            // calc and save get the same order data. The id returned by save (save.data) drives
            // the info and first cancel calls, while the second cancel uses an unknown order
            // number to print errMsg.
            var calc = ShanSongHelper.calc("SS2001", "文件", 2, "", "", receiver, sender);
            Console.WriteLine($"  calc {calc.status}: {calc.data?.amount} yuan, {calc.data?.distance} m");
            var save = ShanSongHelper.save("SS2001", "文件", 2, "", "", receiver, sender);
            Console.WriteLine($"  save {save.status}: {save.data}");
            var info = ShanSongHelper.info("SS2001", save.data);
            Console.WriteLine($"  info {info.status}: {info.data?.orderStatusTxt}, pickup {info.data?.pickupPassword}");
            Console.WriteLine($"  cancel {ShanSongHelper.cancel("SS2001", save.data).status}; cancel unknown: {ShanSongHelper.cancel("SS9999", "x").errMsg}");

            Console.WriteLine("== Caller (mask number)");
            var apply = new MaskNumberApplyRequest(CallConfig.AppId, "13800000001", "13900000002") { validTime = CallConfig.DefaultTime };
            // The request is posted as JSON to BaseUrl plus "/maskNumber/apply". Only the resp
            // part of the reply is kept.
            var resp = JsonConvert.DeserializeObject<MaskNumberApplyResponse>(RequestHelper.GetResponse(CallConfig.BaseUrl + "/maskNumber/apply", JsonConvert.SerializeObject(apply))).resp;
            Console.WriteLine($"  {resp.statusCode}: {resp.realNumA} <-> {resp.realNumB} via {resp.maskNumber}, {resp.validTime} s");

            Console.WriteLine("== Baidu Map reverse geocoding");
            // Longitude comes first, then latitude.
            var address = BELVADEX.Caller.Framework.BD_API.GeocodingAPI.ReGeocoding("120.1551", "30.2741");
            Console.WriteLine($"  {address.status}: adcode {address.result.addressComponent.adcode}");

            Console.WriteLine("== Mail, IO, messages");
            // The mail's outbox line is printed straight after sending.
            MailHelper.Send("noreply@example.com", "secret", "127.0.0.1", new[] { "ops@example.com" }, "日报", "今日完成订单3单");
            Console.WriteLine("  outbox: " + File.ReadAllLines(Outbox.FilePath).Last());
            string xml = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Xml", "message.xml");
            Console.WriteLine($"  IOHelper: {IOHelper.File2ByteArray(xml).Length} bytes in {xml}");
            Console.WriteLine("  captcha sms: " + string.Format(MessageHelper.GetMessageContent("captcha", "content"), Utility.GetRandNumber(4)));
            Console.WriteLine("  recharge: " + DescrptionHelper.GetDescrptionContent("RechargeDescrption", "content"));
            // Each recharge XML node is printed as its NeedPay text, an arrow, and its TotalMoney
            // text.
            Console.WriteLine("  recharge list: " + string.Join(", ", RechargeListHelper.GetRechargeListContent().Cast<System.Xml.XmlNode>().Select(n => n["NeedPay"].InnerText + "->" + n["TotalMoney"].InnerText)));
            SMS.Instance.SendSMS("13800000001", "示例短信");

            Console.WriteLine("== Helpers");
            string id = "11010519491231002X";
            // Sends one ID string through each IDCardHelper reader. The province call also returns
            // a code through its out parameter, which is printed in brackets.
            Console.WriteLine($"  IDCard {id}: {IDCardHelper.GetSexByIdCard(id)}, {IDCardHelper.GetBirthdayByIdCard(id):yyyy-MM-dd}, "
                + $"{IDCardHelper.GetNativeByIdCard(id, out _)}, {IDCardHelper.GetNativeProvinceByIdCard(id, out string code)} ({code}), "
                + $"age {IDCardHelper.GetAgeByIdCard(id)}, {IDCardHelper.GetConstellationByIdCard(id)}");
            Console.WriteLine($"  CityCode 杭州 -> {CityCodeConverter.ToCode("杭州")}, 北京 -> {CityCodeConverter.ToCode("北京")}");
            // GetPinYin is applied per character and joined with spaces. FirstPinYin's characters
            // are joined into one string.
            Console.WriteLine("  PinYin 张三: " + string.Join(" ", "张三".Select(PinYinConverter.GetPinYin)) + ", first letters " + new string("张三".Select(PinYinConverter.FirstPinYin).ToArray()));
            // Arguments go latitude, longitude, then latitude, longitude for the second point. The
            // label prints the result in kilometres.
            Console.WriteLine("  GPS 西湖 -> 钱江新城: " + GPSHelper.GetDistance("30.259244", "120.148757", "30.246027", "120.210792") + " km");
            string b64 = Base64._.Encode("订单123");
            // Decoding the encoded text should print the original string again.
            Console.WriteLine($"  Base64: {b64} -> {Base64._.Decode(b64)}");
            Console.WriteLine("  Md5Utils(GBK): " + Md5Utils.MD5("闪送"));

            Console.WriteLine("== Quartz");
            var quartz = new QuartzScheduleJobManager();
            quartz.Start();
            // The job is named "example", carries its "name" data, and starts at once. Wait()
            // blocks until scheduling completes.
            quartz.ScheduleAsync<ExampleJob>(j => j.WithIdentity("example").UsingJobData("name", "订单超时检查"), t => t.StartNow()).Wait();
            // Prints false if the job has not signalled Done within 10 seconds.
            Console.WriteLine("  scheduled, ran: " + ExampleJob.Done.Wait(TimeSpan.FromSeconds(10)));
            quartz.Stop();

            // Shuts down the listeners in the reverse of the order they were started.
            smtp.Stop();
            server.Stop();
        }
    }
}
