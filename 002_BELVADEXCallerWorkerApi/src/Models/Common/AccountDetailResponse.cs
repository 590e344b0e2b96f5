/*
 * Maps account ledger entries into string-only rows held in AccountDetailList, which starts empty.
 */
using DomainModel.Contract;
using System.Collections.Generic;
using System.Web;
using BELVADEX.Caller.Framework.Utils;

namespace BELVADEX.Caller.WorkerApi.Models.Common
{
    /// <summary>
    /// 阿拉丁币详情查询返回对象
    /// </summary>
    public class AccountDetailResponse
    {
        public AccountDetailResponse()
        {
            AccountDetailList = new List<mAccountDetail>();
        }

        public List<mAccountDetail> AccountDetailList { get; set; }
    }

    public class mAccountDetail
    {
        /// <summary>
        /// The only constructor needs an IAccountDetail, so a row can't be built empty. Ids and the
        /// amount go through ToString and the time through the ConvertDateTime extension.
        /// OperateType goes through EnumHelper's description lookup, so the client gets a
        /// description text rather than the enum name or number.
        /// </summary>
        public mAccountDetail (IAccountDetail detail)
        {
            Id = detail.Id.ToString();
            Code = detail.Code;
            Time = detail.Time.ConvertDateTime();
            OperateType = EnumHelper.GetDescriptionFromEnumValue(detail.OperateType);
            Money = detail.Money.ToString();
            Remark = detail.Remark;
            OwnerId = detail.OwnerId.ToString();
            OperateOwnerId = detail.OperateOwnerId.ToString();
        }
        public string Id { get; set; }
        public string Code { get; set; }
        public string Time { get; set; }
        public string OperateType { get; set; }
        public string Money { get; set; }
        public string Remark { get; set; }
        public string OwnerId { get; set; }
        public string OperateOwnerId { get; set; }
    }
}
