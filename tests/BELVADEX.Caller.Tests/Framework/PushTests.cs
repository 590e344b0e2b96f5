using System;
using System.Collections.Generic;
using BELVADEX.Caller.Framework.BasicEnum;
using BELVADEX.Caller.Framework.Push;
using Xunit;

namespace BELVADEX.Caller.Tests.Framework
{
    public class PushTests : FrameworkTest
    {
        [Fact]
        public void LongIdsGoThroughGeTuiShortIdsThroughJPush()
        {
            // A fresh marker makes every id and title unique, so outbox lines from earlier runs
            // cannot match.
            string marker = Guid.NewGuid().ToString("N");
            var push = new Push(UserTypeEnum.Client);
            var dic = push.GetLinkToAppDic(5);
            dic.Add("OrderId", "88");
            var devices = new List<PushDevice>
            {
                new PushDevice { PushDeviceId = "getui" + marker, PushType = DeviceTypeEnum.ANDROID },
                new PushDevice { PushDeviceId = marker.Substring(0, 18), PushType = DeviceTypeEnum.IOS },
                new PushDevice { PushDeviceId = "no-type", PushType = null },
            };
            string msgId = push.PushSingle(devices, "标题" + marker, "正文", dic);
            // The returned message id must parse as a positive long.
            Assert.True(long.Parse(msgId) > 0);
            var getui = StandIns.Outbox("getui" + marker);
            Assert.Single(getui);
            // The OrderId added to the link dictionary must reach the GeTui payload as an Order
            // object whose Value is 88.
            Assert.Contains("\"Order\":{\"Value\":\"88\"}", getui[0]);
            Assert.Contains("\tJPush\t" + marker.Substring(0, 18) + "\t标题" + marker + " 正文", string.Join("\n", StandIns.Outbox(marker)));
            // Without a key pair for the merchant app, JPush sends nothing and returns "".
            Assert.Equal("", new JPush(UserTypeEnum.Merchant, DeviceTypeEnum.ANDROID).PushSingle("x" + marker, "t", "t", null));

            // Explicit keys let GeTuiPush run without the app settings; the outbox line must carry
            // the alias it was sent to.
            var geTui = new GeTuiPush { APPID = "a", APPKEY = "k", MASTERSECRET = "s" };
            Assert.Contains("\"result\":\"ok\"", geTui.PushMessageToSingleByAlias(geTui.TransmissionTemplate("{}", "标题T", "正文T" + marker), marker));
            Assert.Contains("alias:" + marker, StandIns.Outbox("正文T" + marker)[0]);
        }
    }
}
