using System;
using System.Web.Hosting;
using System.Xml;

namespace BELVADEX.Caller.Framework.Utils
{
    /// <summary>
    /// 充值套餐：message.xml 的 recharge 节点
    /// </summary>
    public static class RechargeListHelper
    {
        /// <summary>
        /// 充值套餐列表，每项有 TotalMoney、NeedPay、Activity、Description
        /// </summary>
        public static XmlNodeList GetRechargeListContent()
        {
            string xmlFile = HostingEnvironment.MapPath("~/bin/Xml/message.xml") ?? System.IO.Path.Combine(System.IO.Path.GetDirectoryName(new Uri(typeof(RechargeListHelper).Assembly.CodeBase).LocalPath), "Xml", "message.xml");
            var document = new XmlDocument();
            document.Load(xmlFile);
            return document.SelectNodes("/root/recharge/item");
        }
    }
}
