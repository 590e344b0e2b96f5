/*
 * Builds the recharge options list when constructed, reading XML nodes from RechargeListHelper and
 * a description text from DescrptionHelper. Each node becomes a MerchantRechargeItem whose strings
 * are the inner text of its child elements, and PhoneNumber is left for the caller to set.
 */
using System.Collections.Generic;
using System.Web;
using System.Xml;

namespace BELVADEX.Caller.WorkerApi.Models.Merchants.Recharges
{
    public class MerchantRechargeListResponse
    {
        public MerchantRechargeListResponse()
        {           
            RechargeList = new List<MerchantRechargeItem>();

            XmlNodeList rechargeNodeList = BELVADEX.Caller.Framework.Utils.RechargeListHelper.GetRechargeListContent();
            // With a null node list, RechargeList stays empty but the description is still loaded.
            if (rechargeNodeList != null)
            {
                foreach (XmlNode xn in rechargeNodeList)
                {
                    // Each node needs TotalMoney, NeedPay, Activity and Description children; if
                    // one is missing, SelectSingleNode returns null and reading InnerText throws.
                    RechargeList.Add(new MerchantRechargeItem()
                    {
                        TotalMoney = xn.SelectSingleNode("TotalMoney").InnerText,
                        NeedPay = xn.SelectSingleNode("NeedPay").InnerText,
                        Activity = xn.SelectSingleNode("Activity").InnerText,
                        Description = xn.SelectSingleNode("Description").InnerText
                    });
                }
            }
            // The description is looked up with the keys "RechargeDescrption" and "content",
            // spelled as written here.
            RechargeDescription = BELVADEX.Caller.Framework.Utils.DescrptionHelper.GetDescrptionContent("RechargeDescrption", "content");
        }
        public string RechargeDescription { get; set; }

        public List<MerchantRechargeItem> RechargeList { get; set; }

        /// <summary>
        /// 商户手机号码(分享时后台处理，前端不需要接收)
        /// </summary>
        public string PhoneNumber { get; set; }
    }

    public class MerchantRechargeItem
    {
        /// <summary>
        /// 账户余额多少
        /// </summary>
        public string TotalMoney { get; set; }

        /// <summary>
        /// 需要付款多少
        /// </summary>
        public string NeedPay { get; set; }

        /// <summary>
        /// 活动标签（不一定会有）
        /// </summary>
        public string Activity { get; set; }
        /// <summary>
        /// ///活动介绍文字
        /// </summary>
        public string Description { get; set; }
    }


}
