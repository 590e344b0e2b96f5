/*
 * Builds the recharge options from helper-supplied XML plus a description text, all during
 * construction.
 */
using System.Collections.Generic;
using System.Web;
using System.Xml;
using BELVADEX.Caller.Framework.Utils;

namespace BELVADEX.Caller.WorkerApi.Models.Common
{
    /// <summary>
    /// 充值列表返回
    /// </summary>
    public class RechargeListResponse
    {
        public RechargeListResponse()
        {
            RechargeList = new List<RechargeItem>();
            // A null node list leaves RechargeList empty. Otherwise each node must have
            // TotalMoney, NeedPay, Activity and Description children, because SelectSingleNode
            // returns null for a missing one and reading InnerText then throws.
            XmlNodeList rechargeListNodes = RechargeListHelper.GetRechargeListContent();
            if (rechargeListNodes != null)
            {
                foreach (XmlNode item in rechargeListNodes)
                {
                    RechargeList.Add(new RechargeItem()
                    {
                        TotalMoney = item.SelectSingleNode("TotalMoney").InnerText,
                        NeedPay = item.SelectSingleNode("NeedPay").InnerText,
                        Activity = item.SelectSingleNode("Activity").InnerText,
                        Description = item.SelectSingleNode("Description").InnerText
                    });
                }
            }
            // Fetched after the list, whether or not any options were found.
            RechargeDescription = DescrptionHelper.GetDescrptionContent("RechargeDescrption", "content");
        }
      
        public string RechargeDescription { get; set; }
        public List<RechargeItem> RechargeList { get; set; }
    }
    public class RechargeItem
    {
        public string TotalMoney { get; set; }
        public string NeedPay { get; set; }
        public string Activity { get; set; }
        public string Description { get; set; }
    }
}
