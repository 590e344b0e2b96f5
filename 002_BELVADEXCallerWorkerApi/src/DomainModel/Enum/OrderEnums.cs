/*
 * Gathers the order-side codes: the status lifecycle, order sources and types, refund reasons and
 * states, payment modes and states, pricing and income rules, reward triggers, client app pages,
 * operation log types, recharge states and a few integer status constants. Many enums give one
 * number several names, grouped by the code that uses them (merchant orders, WeChat order reading,
 * history queries). Every alias compares equal to its target, so the number is what matters in
 * comparisons. Static classes of const fields add more names for existing members without adding
 * new values.
 */
using System.ComponentModel;

namespace DomainModel.Enum
{
    /// <summary>
    /// 订单状态（声明顺序即订单的生命周期，代码按数值比较先后；数值发给 App）
    /// </summary>
    public enum OrderStatusEnum
    {
        /// <summary>
        /// The values are not consecutive. After AssignWorker 5 come 10, 18, 19, 20, 30, 40, 50 and
        /// 60, so code that steps through statuses must use the declared numbers, not positions.
        /// </summary>
        [Description("待服务商接单")]
        WaitForMerchantAccept = 1,
        [Description("抢单中")]
        ClosePayment = 2,
        [Description("抢单中")]
        Stay_Accept = ClosePayment,
        [Description("服务商已接单")]
        Server = 3,
        [Description("待派单")]
        Confirmed = 4,
        [Description("派单中")]
        AssignWorker = 5,
        /// <summary>
        /// Five names in all share 10, so turning 10 back into a name cannot tell them apart; log
        /// or compare the number.
        /// </summary>
        [Description("待师傅接单")]
        WaitingWorkerAccept = 10,
        [Description("待师傅接单")]
        WaitComplete = WaitingWorkerAccept,
        [Description("待师傅接单")]
        ServicerReleased = WaitingWorkerAccept,
        [Description("待师傅接单")]
        OrderStatus10 = WaitingWorkerAccept,
        /// <summary>
        /// ServicerAccepted 18 has eleven names in all, including Paid and WaitingClientComfirm.
        /// Whatever the names suggest, all of them are this one stage, so status == Paid is true
        /// for every accepted order.
        /// </summary>
        [Description("已接单")]
        ServicerAccepted = 18,
        [Description("已接单")]
        Pending = ServicerAccepted,
        [Description("已接单")]
        Ongoing = ServicerAccepted,
        [Description("已接单")]
        Appointed = ServicerAccepted,
        [Description("已接单")]
        Paid = ServicerAccepted,
        [Description("已接单")]
        WaitForService = ServicerAccepted,
        [Description("已接单")]
        WaitingClientComfirm = ServicerAccepted,
        [Description("已接单")]
        OrderStatus18 = ServicerAccepted,
        [Description("已上门")]
        Arrived = 19,
        [Description("已上门")]
        OrderStatus19 = Arrived,
        [Description("服务中")]
        InService = 20,
        [Description("服务中")]
        OrderStatus20 = InService,
        [Description("已完工待确认")]
        WaitConfirm = 30,
        [Description("已完工待确认")]
        Finished = WaitConfirm,
        [Description("已完工待确认")]
        OrderStatus30 = WaitConfirm,
        /// <summary>
        /// Complaint is an alias of Comfirmed 40, so confirmed and disputed orders carry the same
        /// number, and OrderStatus.DisputedOrders matches every confirmed order.
        /// </summary>
        [Description("已确认")]
        Comfirmed = 40,
        [Description("已确认")]
        Complaint = Comfirmed,
        [Description("已确认")]
        OrderStatus40 = Comfirmed,
        /// <summary>
        /// Canceled is 50. A test such as status &gt;= Canceled catches 50, TimeOut 60 and the
        /// refund value 70.
        /// </summary>
        [Description("已取消")]
        Canceled = 50,
        [Description("已取消")]
        Cancel = Canceled,
        [Description("已取消")]
        Cancelled = Canceled,
        [Description("已取消")]
        OrderStatus50 = Canceled,
        [Description("已超时")]
        TimeOut = 60,
        // 商户订单（MerchantOrder 部分）的叫法
        [Description("待服务商接单")]
        MerchantSendOrder = WaitForMerchantAccept,
        [Description("抢单中")]
        WaitForAccept = ClosePayment,
        /// <summary>
        /// ServicePersonnelHaveVisitedTheDoor maps to Server 3, the stage where the merchant has
        /// accepted, not to Arrived 19; the number decides, not the name.
        /// </summary>
        [Description("服务商已接单")]
        ServicePersonnelHaveVisitedTheDoor = Server,
        [Description("服务商已接单")]
        PendingAssign = Server,
        [Description("服务商已接单")]
        WaitForConfirm = Server,
        [Description("待派单")]
        WaitForConnection = Confirmed,
        [Description("已接单")]
        Assigned = ServicerAccepted,
        /// <summary>
        /// WorkerFinished equals Arrived 19, not WaitConfirm 30, so numeric comparisons place it
        /// before InService 20.
        /// </summary>
        [Description("已上门")]
        Worker = Arrived,
        [Description("已上门")]
        WorkerFinished = Arrived,
        // 微信读单（MerchantWx）：列表中退款行的状态；其余为已有状态的叫法
        [Description("退款")]
        Refund = 70,
        [Description("已取消")]
        已取消 = Canceled,
        [Description("待服务商接单")]
        已投保 = WaitForMerchantAccept,
        [Description("待师傅接单")]
        已派发 = WaitingWorkerAccept,
        [Description("已接单")]
        已接单 = ServicerAccepted,
        [Description("已接单")]
        Paied = ServicerAccepted,
        [Description("已完工待确认")]
        App_Finish = WaitConfirm,
        /// <summary>
        /// PayingOffline 31 and WaitingPayOff 32 are the only values between WaitConfirm 30 and
        /// Comfirmed 40. A range check 30 &lt;= s &lt; 40 therefore covers awaiting confirmation
        /// and both payment states.
        /// </summary>
        [Description("线下支付中")]
        PayingOffline = 31,
        [Description("待支付")]
        WaitingPayOff = 32,
        [Description("已取消")]
        UserHasCancelledTheOrder = Canceled,
        /// <summary>
        /// PlatformHasClosedTheOrder, DealWith and NoDealWith all equal TimeOut 60, so they cannot
        /// be told apart by value.
        /// </summary>
        [Description("已超时")]
        PlatformHasClosedTheOrder = TimeOut,
        [Description("已超时")]
        DealWith = TimeOut,
        [Description("已超时")]
        NoDealWith = TimeOut,
        /// <summary>
        /// Refunded reuses 70 from Refund, labelled 已退款 instead of 退款. Both are above TimeOut 60,
        /// so any status greater than 60 is a refund row.
        /// </summary>
        [Description("已退款")]
        Refunded = 70,
        [Description("已确认")]
        OrderOver = Comfirmed,
    }

    /// <summary>
    /// 订单状态的另一种叫法（历史订单查询用）
    /// </summary>
    public static class OrderStatus
    {
        /// <summary>
        /// Completed resolves through Finished to WaitConfirm 30, not to Comfirmed 40;
        /// DisputedOrders resolves to 40 and Expired to 60. Because these are const, their values
        /// are compiled into the code that uses them.
        /// </summary>
        public const OrderStatusEnum Completed = OrderStatusEnum.Finished;
        public const OrderStatusEnum DisputedOrders = OrderStatusEnum.Complaint;
        public const OrderStatusEnum Expired = OrderStatusEnum.TimeOut;
    }

    /// <summary>
    /// 订单来源（ServiceOrder.Source）
    /// </summary>
    public enum OrderFromEnum
    {
        /// <summary>
        /// App is 0, so default(OrderFromEnum) is App and an unset source reads as App.
        /// </summary>
        [Description("App")]
        App = 0,
        [Description("淘生活")]
        淘生活 = 1,
        [Description("淘生活")]
        淘生活平台 = 淘生活,
        [Description("淘生活")]
        TaoLife = 淘生活,
        [Description("第三方平台1")]
        第三方平台1 = 2,
        [Description("第三方平台2")]
        第三方平台2 = 3,
        [Description("第三方平台3")]
        第三方平台3 = 4,
        [Description("第三方平台4")]
        第三方平台4 = 5,
        [Description("京东支付")]
        JingDongZhiFu = 6,
        [Description("淘宝支付")]
        TaoBaoZhiFu = 7,
        [Description("天猫商城1")]
        TaoBaoMall1 = 8,
        [Description("天猫商城2")]
        TaoBaoMall2 = 9,
        [Description("天猫商城3")]
        TaoBaoMall3 = 10,
        [Description("天猫商城4")]
        TaoBaoMall4 = 11,
        [Description("saas平台")]
        saas平台 = 12,
        [Description("蚂蚁保险平台")]
        蚂蚁保险平台 = 13,
        [Description("晓鸟保险平台")]
        晓鸟保险平台 = 14,
        [Description("地产开发商网销平台")]
        地产开发商网销平台 = 15,
        [Description("UC推送")]
        UC推送 = 16,
        [Description("天猫精灵")]
        天猫精灵 = 17,
        [Description("UC仅维修")]
        UC仅维修 = 18,
        [Description("UC贴膜")]
        UC贴膜 = 19,
        [Description("微信小程序")]
        WeChatApplet = 20,
        [Description("微信公众号")]
        WeChatPublic = 21,
        [Description("必应iOS")]
        BiyingIos = 22,
        [Description("百度智能小程序")]
        BaiduSmartProgram = 23,
        [Description("美团")]
        MeiTuan = 24,
        [Description("美团V2")]
        MeiTuanV2 = 25,
        [Description("美团维修")]
        MeiTuanMaintenance = 26,
        // 商户订单（MerchantOrder 部分）的叫法
        [Description("京东支付")]
        JD = JingDongZhiFu,
        [Description("京东2")]
        JD2 = 27,
        [Description("京东到家")]
        JDHK = 28,
        [Description("TSB")]
        TSB = 29,
        [Description("饿了么")]
        OutSideEbuy = 30,
        [Description("美团")]
        OutSideMeiTuan = MeiTuan,
    }

    /// <summary>订单来源（UC、天猫精灵等渠道的叫法）</summary>
    public static class OrderSourceEnum
    {
        /// <summary>
        /// Each constant only renames an OrderFromEnum member, here 16 to 19, and adds no new
        /// values.
        /// </summary>
        public const OrderFromEnum UC推送 = OrderFromEnum.UC推送;
        public const OrderFromEnum 天猫精灵 = OrderFromEnum.天猫精灵;
        public const OrderFromEnum UC仅维修 = OrderFromEnum.UC仅维修;
        public const OrderFromEnum UC贴膜 = OrderFromEnum.UC贴膜;
    }

    /// <summary>订单来源（小程序、公众号等渠道的叫法）</summary>
    public static class ServiceOrderSourceEnum
    {
        public const OrderFromEnum WeChatApplet = OrderFromEnum.WeChatApplet;
        public const OrderFromEnum WeChatPublic = OrderFromEnum.WeChatPublic;
        public const OrderFromEnum BiyingIos = OrderFromEnum.BiyingIos;
        public const OrderFromEnum BaiduSmartProgram = OrderFromEnum.BaiduSmartProgram;
    }

    /// <summary>订单来源（淘生活的叫法）</summary>
    public static class ServiceSourceEnum
    {
        public const OrderFromEnum TaobaoLife = OrderFromEnum.淘生活;
    }

    /// <summary>
    /// 订单类型
    /// </summary>
    public enum OrderTypeEnum
    {
        /// <summary>
        /// Normal is 0, so a row with no type set reads as an ordinary order.
        /// </summary>
        [Description("普通订单")]
        Normal = 0,
        // 微信读单（MerchantWx）：话费充值等非服务订单，数值即其服务大类（ServiceType.Id）
        [Description("话费充值")]
        PHONE = 101,
        [Description("其他")]
        OTHER = 102,
    }

    /// <summary>
    /// 退款原因
    /// </summary>
    public enum RefundReasonEnum
    {
        /// <summary>
        /// Reasons are 1 to 4 plus Other at 99. There is no 0, so default(RefundReasonEnum) has no
        /// name.
        /// </summary>
        [Description("客户临时取消服务")]
        ClientCancel = 1,
        [Description("服务未完成")]
        ServiceUnfinished = 2,
        [Description("客户多付了费用")]
        OverPaid = 3,
        [Description("客户对服务不满意")]
        Unsatisfied = 4,
        [Description("其他原因")]
        Other = 99,
    }

    /// <summary>
    /// 直付退款状态
    /// </summary>
    public enum DirectPayRefoundStatusEnum
    {
        /// <summary>
        /// UnderReview is 0, and Review (1) is labelled 未通过, meaning not passed; rely on the label,
        /// not the name.
        /// </summary>
        [Description("审核中")]
        UnderReview = 0,
        [Description("未通过")]
        Review = 1,
        [Description("退款中")]
        Refund = 2,
        [Description("已退款")]
        Refunded = 3,
    }

    /// <summary>
    /// 支付方式（名称会存入支付记录，不要给 Offline 起别名）
    /// </summary>
    public enum PaymentModeEnum
    {
        /// <summary>
        /// All four WeChat spellings resolve to 2, so parsing any of them from a stored name gives
        /// 2. Values 3 to 5 are offline or scan-to-pay collection, and 6 is a discount card.
        /// </summary>
        [Description("支付宝")]
        AliPay = 1,
        [Description("微信支付")]
        Wechart = 2,
        [Description("微信支付")]
        WeChat = Wechart,
        [Description("微信支付")]
        Wxpay = Wechart,
        [Description("微信支付")]
        wxPay = Wechart,
        [Description("线下支付")]
        Offline = 3,
        [Description("支付宝扫码收款")]
        AlipayOfflinePayment = 4,
        [Description("微信扫码收款")]
        WechatOfflinePayment = 5,
        [Description("优惠卡")]
        DiscountCard = 6,
    }

    /// <summary>
    /// 支付状态（支付记录与单笔支付）
    /// </summary>
    public enum PaymentStatusEnum
    {
        /// <summary>
        /// Payment 0 is the unpaid default. Success, Paid, PaySuccess and Finish all alias Payed 1,
        /// so each of them tests the same paid state.
        /// </summary>
        [Description("待支付")]
        Payment = 0,
        [Description("已支付")]
        Payed = 1,
        [Description("已支付")]
        Success = Payed,
        [Description("已支付")]
        Paid = Payed,
        [Description("已支付")]
        PaySuccess = Payed,
        [Description("已支付")]
        Finish = Payed,
        [Description("已作废")]
        Ignore = 2,
        [Description("退款中")]
        Refunding = 3,
        [Description("已退款")]
        Refunded = 4,
    }

    /// <summary>
    /// 支付对象
    /// </summary>
    public enum PaymentTargetEnum
    {
        [Description("支付给服务者")]
        ToUser = 1,
        [Description("支付全部费用")]
        CompletePayment = 2,
    }

    /// <summary>
    /// 活动返还方式
    /// </summary>
    public enum ReturnTypeEnum
    {
        [Description("优惠卡")]
        DiscountCard = 1,
        [Description("现金")]
        Cash = 2,
    }

    /// <summary>
    /// 扫码收款方式
    /// </summary>
    public enum ScanModelEnum
    {
        [Description("微信")]
        Wxpay = 1,
        [Description("支付宝")]
        Alipay = 2,
    }

    /// <summary>
    /// 服务计价方式
    /// </summary>
    public enum ServicePriceTypeEnum
    {
        /// <summary>
        /// One, Suit, 固定价格 and FixedPrice all equal 1; Negotiable 2 is the only other price type.
        /// </summary>
        [Description("固定价格")]
        One = 1,
        [Description("固定价格")]
        Suit = One,
        [Description("固定价格")]
        固定价格 = One,
        [Description("固定价格")]
        FixedPrice = One,
        [Description("面议")]
        Negotiable = 2,
    }

    /// <summary>
    /// 服务者收入计算方式
    /// </summary>
    public enum PriceCalcuTypeEnum
    {
        /// <summary>
        /// Rake, Range, 统一比例 and NotCompleteStageCalcu are all 1, a single rate; only UnitPrice 2
        /// prices by unit.
        /// </summary>
        [Description("统一比例")]
        Rake = 1,
        [Description("统一比例")]
        Range = Rake,
        [Description("统一比例")]
        统一比例 = Rake,
        [Description("按服务单价")]
        UnitPrice = 2,
        [Description("统一比例")]
        NotCompleteStageCalcu = Rake,
    }

    /// <summary>
    /// 奖励触发点
    /// </summary>
    public enum RewardTriggerEnum
    {
        [Description("普通奖励")]
        Normal = 1,
        [Description("开门奖励")]
        StartDoor = 2,
        [Description("开门奖励")]
        SetStartDoorEvent = StartDoor,
        [Description("抢单奖励")]
        抢单 = 3,
        [Description("抢单奖励")]
        AcceptOrder = 抢单,
        [Description("开门奖励")]
        StartDoorReward = StartDoor,
    }

    /// <summary>
    /// 奖励的价格比较方式
    /// </summary>
    public enum GreaterLessEqualEnum
    {
        /// <summary>
        /// Members have no Description attribute. Values 1 to 5 read as &gt;, &gt;=, =, &lt;=, &lt;
        /// in that order.
        /// </summary>
        大于 = 1,
        大于等于 = 2,
        等于 = 3,
        小于等于 = 4,
        小于 = 5,
    }

    /// <summary>
    /// 上线/下线
    /// </summary>
    public enum OnOffLineEnum
    {
        [Description("下线")]
        Offline = 0,
        [Description("上线")]
        Online = 1,
    }

    /// <summary>
    /// 客户端 App 的页面（推送时的 AppViewId）
    /// </summary>
    public enum ClientAppLinkEnum
    {
        [Description("订单详情")]
        ClientOrderDetailLink = 1,
        [Description("支付通知")]
        ClientPayNoticeLink = 2,
        [Description("师傅出门通知")]
        ClientWorkerGoneoutLink = 3,
        [Description("评价")]
        ClientEvaluationLink = 4,
    }

    /// <summary>
    /// 订单操作记录类型
    /// </summary>
    public enum OrderOperatingEnum
    {
        /// <summary>
        /// Operation codes run from 1 to 13 with one name each, so a logged value maps back to
        /// exactly one operation.
        /// </summary>
        [Description("接单")]
        Accept = 1,
        [Description("改价")]
        EditPrice = 2,
        [Description("上门")]
        StartTheDoor = 3,
        [Description("开始服务")]
        StartService = 4,
        [Description("完工")]
        Finish = 5,
        [Description("取消")]
        Cancel = 6,
        [Description("转为抢单")]
        InitiateTurnIntoScrambleOrder = 7,
        [Description("抢单")]
        Scramble = 8,
        [Description("商户派单")]
        MerchantAssignWorker = 9,
        [Description("删除")]
        Delete = 10,
        [Description("申请退款")]
        Refund = 11,
        [Description("支付")]
        Pay = 12,
        [Description("确认完成")]
        ClientConfirm = 13,
    }

    /// <summary>
    /// 师傅状态（与 CommonEnum.YesOrNo 按数值比较：1 为已审核）
    /// </summary>
    public static class WorkerStatus
    {
        /// <summary>
        /// These are plain ints, not an enum, and match YesOrNo by number: Verified 1 equals
        /// (int)CommonEnum.YesOrNo.YES.
        /// </summary>
        public const int Unverified = 0;
        public const int Verified = 1;
    }

    /// <summary>
    /// 商户状态（Merchant.Status 为数值，1 为已入驻）
    /// </summary>
    public static class MerchantStatus
    {
        /// <summary>
        /// 已入驻 and AllowAcceptOrder both equal Verified 1, which is also StatusEnum.正常, so the
        /// single check status == 1 stands for all three.
        /// </summary>
        public const int Verified = 1;
        public const int 已入驻 = Verified;
        public const int AllowAcceptOrder = Verified;
    }

    /// <summary>
    /// 通用枚举
    /// </summary>
    public static class CommonEnum
    {
        public enum YesOrNo
        {
            NO = 0,
            YES = 1,
        }
    }

    /// <summary>
    /// 充值状态
    /// </summary>
    public enum RechargeStatusEnum
    {
        /// <summary>
        /// Unpaid 0 has three names and paid 1 has two; a new recharge record defaults to unpaid.
        /// </summary>
        [Description("未支付")]
        Untreatted = 0,
        [Description("未支付")]
        Wait = Untreatted,
        [Description("未支付")]
        未支付 = Untreatted,
        [Description("已支付")]
        Recharged = 1,
        [Description("已支付")]
        已支付 = Recharged,
    }

    /// <summary>
    /// 账户流水类型（即结算类型）
    /// </summary>
    public static class AccountDetailOperateTypeEnum
    {
        /// <summary>
        /// These constants alias SettlementTypeEnum members, so they compare equal to those values
        /// wherever SettlementTypeEnum is used.
        /// </summary>
        public const SettlementTypeEnum Recharge = SettlementTypeEnum.Recharge;
        public const SettlementTypeEnum OrderIncome = SettlementTypeEnum.OrderIncome;
    }
}
