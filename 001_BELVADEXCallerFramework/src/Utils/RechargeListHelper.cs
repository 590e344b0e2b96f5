/*
 * Loads message.xml on every call and returns its recharge item nodes, or an empty list when none
 * match.
 */
using System;
using System.Web.Hosting;
using System.Xml;

namespace BELVADEX.Caller.Framework.Utils
{
    /// <summary>
    /// 充值列表：message.xml 中 recharge 下的 item 节点（TotalMoney、NeedPay、Activity、Description）
    /// </summary>
    public static class RechargeListHelper
    {
        public static XmlNodeList GetRechargeListContent()
        {
            // Outside a hosted site MapPath gives null, so the file is looked up in an Xml folder
            // next to the assembly.
            string xmlFile = HostingEnvironment.MapPath("~/bin/Xml/message.xml") ?? System.IO.Path.Combine(System.IO.Path.GetDirectoryName(new Uri(typeof(RechargeListHelper).Assembly.CodeBase).LocalPath), "Xml", "message.xml");
            XmlDocument document = new XmlDocument();
            document.Load(xmlFile);
            return document.SelectNodes("/root/recharge/item");
        }
    }
}
