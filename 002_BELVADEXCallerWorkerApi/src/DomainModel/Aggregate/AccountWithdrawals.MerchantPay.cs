using DomainModel.Enum;

namespace DomainModel.Aggregate
{
    public partial class AccountWithdrawals
    {
        /// <summary>提现渠道</summary>
        public ChannelTypeEnum ChannelType { get; set; }

        /// <summary>提现账户（显示用）</summary>
        public string ChannelTypeStr { get; set; }

        /// <summary>备注</summary>
        public string Mark { get; set; }
    }
}
