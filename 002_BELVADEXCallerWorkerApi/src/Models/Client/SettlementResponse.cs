/*
 * Data shapes returned for a worker's income and expense records. SettlementInfoResponse is one
 * record row, with every value carried as a string. SettlementInfoResponseList holds one page of
 * those rows plus the total row count. SettlementResponse and SettlementInfoResponseListEx add the
 * searched-period total and the available balance on top of that page. SettlementDetailResponse
 * nests title and content lines into a tree, and SettlementType is a plain name and value pair for
 * listing categories.
 */
using System.Collections.Generic;

namespace BELVADEX.Caller.WorkerApi.Models.Client
{
    /// <summary>
    /// 收支记录行
    /// </summary>
    public class SettlementInfoResponse
    {
        /// <summary>
        /// Identifiers and times are strings, so any formatting is done by whoever fills the row.
        /// </summary>
        public string Id { get; set; }

        /// <summary>结算类别</summary>
        public string SettlementType { get; set; }

        /// <summary>结算金额（带正负号）</summary>
        public string Amount { get; set; }

        /// <summary>结算日期</summary>
        public string SettlementDate { get; set; }

        public string CreationTime { get; set; }

        /// <summary>提现失败原因</summary>
        public string ReasonForPayment { get; set; }

        /// <summary>提现状态</summary>
        public string IsSucceed { get; set; }

        /// <summary>服务类别</summary>
        public string ServiceTypeName { get; set; }

        /// <summary>客户姓名</summary>
        public string RealName { get; set; }

        /// <summary>客户头像</summary>
        public string OrderageImage { get; set; }

        public string ServiceId { get; set; }

        /// <summary>所属商户</summary>
        public string componyId { get; set; }
    }

    /// <summary>
    /// 收支记录（一页）
    /// </summary>
    public class SettlementInfoResponseList
    {
        public SettlementInfoResponseList()
        {
            // Starting with an empty list makes a page with no rows serialize as [] rather than
            // null; the setter can still replace it.
            List = new List<SettlementInfoResponse>();
        }

        /// <summary>结算明细总行数</summary>
        public string TotalCount { get; set; }

        public List<SettlementInfoResponse> List { get; set; }
    }

    /// <summary>
    /// 收支记录及统计
    /// </summary>
    public class SettlementResponse : SettlementInfoResponseList
    {
        /// <summary>历史搜索总金额</summary>
        public string Summary { get; set; }

        /// <summary>账户可用余额</summary>
        public string BalanceCredit { get; set; }
    }

    /// <summary>
    /// 收支记录及统计（Token 已由调用方校验）
    /// </summary>
    public class SettlementInfoResponseListEx : SettlementResponse
    {
        /// <summary>
        /// Adds nothing of its own, but the base constructor still runs, so List starts out empty
        /// here too.
        /// </summary>
        public SettlementInfoResponseListEx()
        {
        }
    }

    /// <summary>
    /// 结算明细：一行标题和内容；师傅的结算明细以类别、金额为标题行，SettlementDetail 为各明细行
    /// </summary>
    public class SettlementDetailResponse
    {
        public string Title { get; set; }

        public string Content { get; set; }

        /// <summary>
        /// Each child uses the same type, so details can nest to any depth; the list is not created
        /// here and stays null until it is assigned.
        /// </summary>
        public List<SettlementDetailResponse> SettlementDetail { get; set; }
    }

    /// <summary>
    /// 结算类型
    /// </summary>
    public class SettlementType
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
