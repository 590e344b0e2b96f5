// Stand-in for the WeChat servers the merchant WeChat-order side (微信读单) calls: the WeChat Pay refund API
// (secapi/pay/refund). It answers from the request: a refund of at most the paid amount succeeds, with a refund id
// derived from the refund number; the setting WxPay_RefundUrl points here (StandInServer, path /wx/).
using System;
using System.Linq;
using System.Xml.Linq;

namespace Stubs
{
    public class WxStandIn
    {
        public string Handle(string path, string body)
        {
            if (path != "secapi/pay/refund") return null;
            var request = XElement.Parse(body);
            string Field(string name) => (string)request.Element(name);
            var reply = new XElement("xml", new XElement("return_code", "SUCCESS"), new XElement("return_msg", "OK"));
            bool complete = new[] { "appid", "mch_id", "out_trade_no", "out_refund_no", "total_fee", "refund_fee" }.All(x => !string.IsNullOrEmpty(Field(x)));
            if (!complete || !int.TryParse(Field("total_fee"), out int total) || !int.TryParse(Field("refund_fee"), out int refund) || refund <= 0 || refund > total)
            {
                reply.Add(new XElement("result_code", "FAIL"), new XElement("err_code", "INVALID_REQUEST"), new XElement("err_code_des", "参数错误"));
                return reply.ToString(SaveOptions.DisableFormatting);
            }
            reply.Add(new XElement("result_code", "SUCCESS"), new XElement("appid", Field("appid")), new XElement("mch_id", Field("mch_id")),
                new XElement("out_trade_no", Field("out_trade_no")), new XElement("out_refund_no", Field("out_refund_no")),
                new XElement("refund_id", "50" + StandInServer.Hash(Field("out_refund_no")).Substring(0, 26)),
                new XElement("total_fee", total), new XElement("refund_fee", refund));
            return reply.ToString(SaveOptions.DisableFormatting);
        }
    }
}
