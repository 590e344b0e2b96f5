/*
 * Declares small domain enums for evaluation targets, withdrawal accounts, worker kinds and
 * call-record ownership, each value tagged with a Description attribute holding its Chinese
 * display text.
 */
using System.ComponentModel;

namespace DomainModel.Enum
{
    /// <summary>
    /// 评价对象类型
    /// </summary>
    public enum EvaluationOwnerTypeEnum
    {
        /// <summary>
        /// This is the only member and it is 3, not 0, so default(EvaluationOwnerTypeEnum) is not a
        /// named value.
        /// </summary>
        [Description("商户")]
        商户 = 3,
    }

    /// <summary>
    /// 提现账户类型
    /// </summary>
    public enum UserAccountTypeEnum
    {
        [Description("现金账户")]
        Cash = 1,
    }

    /// <summary>
    /// 工人类型
    /// </summary>
    public enum WorkerTypeEnum
    {
        [Description("个人")]
        PERSON = 1,
        [Description("企业")]
        COMPANY = 2,
        [Description("商户招募")]
        zhaoSheng = 3,
    }

    /// <summary>
    /// 通话记录归属类型
    /// </summary>
    public enum SmallType
    {
        [Description("售后品牌（商户）")]
        AfterSalesOwn = 3,
    }
}
