/*
 * Adds the branch hierarchy, the headquarters-system number and the per-merchant dispatch fee to
 * Merchant.
 */
namespace DomainModel.Aggregate
{
    public partial class Merchant
    {
        /// <summary>上级商户（总店）的 Id，总店为 null</summary>
        public int? ParentID { get; set; }

        /// <summary>商户在总部系统中的编号</summary>
        public long? MasterMerchantID { get; set; }

        /// <summary>商户的派单费用</summary>
        public MerchantCommentCost CommentCost { get; set; } = new MerchantCommentCost();
    }

    /// <summary>
    /// 商户的派单费用
    /// </summary>
    public class MerchantCommentCost
    {
        /// <summary>
        /// Starts at zero in the instance that the Merchant initialiser creates.
        /// </summary>
        public decimal CommentCost { get; set; }
    }
}
