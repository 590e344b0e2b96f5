using DomainModel.Common;
using DomainModel.Enum;

namespace DomainModel.Aggregate.OrderAggregate
{
    public partial class ServiceOrder
    {
        /// <summary>
        /// 商户能否改价：固定价格的服务不能改；商户接单后（派单前）可以定价，之后同师傅改价
        /// </summary>
        public ActionResult CanMerchantChangePrice(ServicePriceTypeEnum? priceType)
        {
            if (priceType == ServicePriceTypeEnum.FixedPrice)
            {
                return ActionResult.Fail(new ActionResult(), ErrorCode.FORMAL_STATUS_FORBIDDEN, "固定价格的服务不能改价");
            }
            if (Status == OrderStatusEnum.ServicePersonnelHaveVisitedTheDoor && !IsPayOff)
            {
                return ActionResult.Succeed(new ActionResult());
            }
            return CanWorkerChangePrice();
        }
    }

    /// <summary>
    /// 新的订单备注（写备注的人与内容）
    /// </summary>
    public class Note
    {
        public Note(string content, User author)
        {
            Content = content;
            Author = author;
        }

        public string Content { get; }

        public User Author { get; }
    }
}
