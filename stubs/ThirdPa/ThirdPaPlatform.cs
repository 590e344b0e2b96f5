// Stand-in for the partner order platforms (Meituan, Tmall, UC, WeChat applet, insurance and saas platforms) that
// receive order progress: each call is recorded in the outbox (channel ThirdPa) and answered as accepted.
using System.Collections.Generic;
using System.Linq;

namespace Stubs
{
    public static class ThirdPaPlatform
    {
        public static string Send(string api, IDictionary<string, string> fields)
        {
            fields.TryGetValue("orderId", out string orderId);
            Outbox.Write("ThirdPa", orderId, api + " " + string.Join("&", fields.Select(x => x.Key + "=" + x.Value)));
            return "{\"code\":0,\"msg\":\"ok\"}";
        }
    }
}
