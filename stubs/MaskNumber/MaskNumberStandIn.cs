// Stand-in for the privacy-number ("Caller", 小号) service: applying for a mask number that connects
// realNumA and realNumB. The same pair always gets the same mask number, derived from the two numbers.
using System;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public class MaskNumberStandIn
    {
        public string Handle(string sig, string authorization, string body)
        {
            var request = JObject.Parse(body);
            string a = (string)request["realNumA"], b = (string)request["realNumB"];
            string account = null;
            try
            {
                account = Encoding.UTF8.GetString(Convert.FromBase64String((authorization ?? "").TrimEnd(';')));
            }
            catch (FormatException)
            {
            }
            string statusCode = string.IsNullOrEmpty(sig) || sig.Length != 32 || account == null || !account.Contains(":") ? "111111"
                : string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b) ? "111112" : "000000";
            string mask = statusCode != "000000" ? null
                : "170" + (Convert.ToInt64(StandInServer.Hash(a + "-" + b).Substring(0, 10), 16) % 100000000).ToString("00000000");
            return JsonConvert.SerializeObject(new
            {
                resp = new
                {
                    statusCode,
                    dateCreated = DateTime.Now.ToString("yyyyMMddHHmmss"),
                    represent = statusCode == "000000" ? "成功" : "参数或鉴权错误",
                    realNumA = a,
                    realNumB = b,
                    maskNumber = mask,
                    areaCode = (string)request["areaCode"],
                    validTime = (string)request["validTime"],
                    needRecord = (string)request["needRecord"],
                }
            });
        }
    }
}
