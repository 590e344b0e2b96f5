/*
 * Handles payments where a worker's app scans a customer's payment barcode, and has two endpoints
 * that return Alipay and WeChat Pay signing data from shared static services. ScanCodePay checks
 * the token and the scan code, and rejects a repeat of the same user, order and code for two
 * seconds using a cache entry. It then checks that the order exists, is unpaid and has a price,
 * and routes the request by the code's first two characters to TryWxpayPay or TryAlipayPay. Each
 * Try method rebuilds the order's payment lines and records the scan in one transaction. It then
 * passes the payment record id and amount to a Process method, which calls the provider and, in a
 * second transaction, either settles the order or resets its payment record. Results come back
 * through a Meta passed by ref; the caller compares its ErrorCode with SUCCESS before it reads the
 * provider status.
 */
using Aop.Api.Response;
using DomainModel.Aggregate;
using DomainModel.Aggregate.ActivityAggregate;
using DomainModel.Aggregate.OrderAggregate;
using DomainModel.Aggregate.PaymentsAggregate;
using DomainModel.Common;
using DomainModel.Contract;
using DomainModel.Enum;
using DomainModel.Repository;
using DomainModel.Service.PaymentService;
using Newtonsoft.Json.Linq;
using Ninject;
using Ninject.Parameters;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web.Http;
using WebApiCommon;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.WorkerApi.Framework.Pay.Ailpay;
using BELVADEX.Caller.WorkerApi.Framework.Pay.Wxpay;
using BELVADEX.Caller.WorkerApi.Models.Pay.Alipay;
using BELVADEX.Caller.WorkerApi.Models.Pay.Alipay.Builder;
using BELVADEX.Caller.WorkerApi.Models.Pay.Wxpay;
using BELVADEX.Caller.WorkerApi.Models.Common;
using BELVADEX.Caller.WorkerApi.Models.Pay.Wxpay.Builder;

namespace BELVADEX.Caller.WorkerApi.Controllers.v2
{
    /// <summary>
    /// Web API controller in which every action returns a BaseResponse whose Meta carries the
    /// outcome as an error code string and a message.
    /// </summary>
    public class PayController : ApiController
    {
        #region 属性：过期时间（两秒钟过期）

        /// <summary>
        /// Lifetime of the duplicate-scan cache entry in ScanCodePay: a second request with the
        /// same user, order and scan code inside these two seconds is rejected with
        /// ORDER_SCAN_REPEAT.
        /// </summary>
        private readonly TimeSpan expired = new TimeSpan(0, 0, 2);

        #endregion

        #region 静态对象

        /// <summary>
        /// Static, so one instance of each service is shared by every request and every controller
        /// instance.
        /// </summary>
        private static readonly AlipayService alipayService = new AlipayService();
        private static readonly WxpayService wxpayService = new WxpayService();

        #endregion

        #region 扫码支付缓存key
        /// <summary>
        /// The placeholders take the token's UserId, the order Guid and the scanned code, so the
        /// duplicate guard works per user, order and code; a different code for the same order gets
        /// its own key.
        /// </summary>
        private const string CACHE_KEY_ORDER_SCAN_PAY = "CACHE_KEY_ORDER_SCAN_PAY.{0}.{1}.{2}";
        #endregion

        #region POST 获取支付宝签名
        /// <summary>
        /// 获取支付宝签名
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<AlipaySignResponse> GetAlipaySign([FromBody]JObject obj)
        {
            // Casting to dynamic lets the service read request fields by member access; the
            // service fills meta by ref, and that meta is returned next to the signature.
            dynamic param = obj;
            Meta meta = new Meta();
            string sign = alipayService.GetAlipaySign(param, ref meta);
            var response = new AlipaySignResponse()
            {
                AlipaySign = sign
            };
            return new BaseResponse<AlipaySignResponse>()
            {
                Meta = meta,
                Body = response
            };
        }
        #endregion

        #region POST 获取微信支付签名
        /// <summary>
        /// 获取微信支付签名
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<WxpaySignResponse> GetWxpaySign([FromBody]JObject obj)
        {
            // Same pattern as GetAlipaySign, except the WeChat service builds a whole WxpayParam
            // object, which is returned as WxpaySign with whatever Meta the service set.
            dynamic param = obj;
            Meta meta = new Meta();
            WxpayParam wxpayParam = wxpayService.GetWxpayParam(param, ref meta);
            var response = new WxpaySignResponse()
            {
                WxpaySign = wxpayParam
            };
            return new BaseResponse<WxpaySignResponse>()
            {
                Meta = meta,
                Body = response
            };
        }
        #endregion

        #region POST 扫描支付
        /// <summary>
        /// 扫描支付
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<object> ScanCodePay([FromBody]JObject obj)
        {
            // Body is never filled in this action, so the result of the scan payment is carried
            // only in Meta.
            BaseResponse<object> result = new BaseResponse<object>();
            Meta meta = new Meta();

            #region  1. 参数校验
            // OrderId and Token are required up front; ScanCode is checked only after the token
            // resolves, so an invalid token is reported before a missing code.
            var orderIdString = obj.GetValue("OrderId")?.ToString();
            var token = obj.GetValue("Token")?.ToString();
            var scanCode = obj["ScanCode"]?.ToString();
            if (string.IsNullOrEmpty(orderIdString) || string.IsNullOrEmpty(token))
            {
                // The error code is the enum value's GetHashCode turned into a string; later steps
                // compare it in the same form against SUCCESS.
                meta.ErrorCode = ErrorCode.URL_MISSING_NEED_PARAM.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.URL_MISSING_NEED_PARAM.GetDescriptionFromEnumValue();
                result.Meta = meta;
                return result;
            }

            // Resolves the token to a user; that UserId becomes part of the duplicate-scan cache
            // key below.
            IToken iToken = Ioc.Kernel.Get<ITokenRepository>().First(token);
            if (iToken == null)
            {
                meta.ErrorCode = ErrorCode.AUTHENTICATION_TOKEN_INVALID.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.AUTHENTICATION_TOKEN_INVALID.GetDescriptionFromEnumValue();
                result.Meta = meta;
                return result;
            }

            if (string.IsNullOrWhiteSpace(scanCode))
            {
                meta.ErrorCode = ErrorCode.URL_MISSING_NEED_PARAM.GetHashCode().ToString();
                meta.ErrorMsg = "扫描的条形码参数错误";
                result.Meta = meta;
                return result;
            }
            #endregion

            #region 2. 使用缓存，解决网路先发送队列后发送的问题

            Guid orderId = new Guid(orderIdString);
            // The cache entry is written before any database work and is never removed here, so it
            // only expires after the two-second window, whether the payment later succeeds or
            // fails.
            var cacheKey = string.Format(CACHE_KEY_ORDER_SCAN_PAY, iToken.UserId, orderId, scanCode);
            var cacheVal = CacheHelper.GetCache(cacheKey);
            // A hit means the same user sent the same order and code less than two seconds ago, so
            // the later copy is turned away.
            if (cacheVal == null)
            {
                CacheHelper.SetCache(cacheKey, obj, expired);
            }
            else
            {
                meta.ErrorCode = ErrorCode.ORDER_SCAN_REPEAT.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.ORDER_SCAN_REPEAT.GetDescriptionFromEnumValue();
                result.Meta = meta;
                return result;
            }
            #endregion

            #region 3. 检查订单信息，订单编号是否存在，验证订单是否可支付
            // PaymentRecord is loaded eagerly because the already-paid check below and both Try
            // methods read it from this order.
            var serviceOrder = Ioc.Kernel.Get<IServiceOrderRepository>().All
                                .Include(a => a.Client)
                                .Include(a => a.PaymentRecord)
                                .Include(a => a.ServiceType)
                                .Where(a => a.Id == orderId).FirstOrDefault();
            if (serviceOrder == null)
            {
                meta.ErrorCode = ErrorCode.ORDER_ID_INVALID.GetHashCode().ToString();
                meta.ErrorMsg = "无效订单号";
                result.Meta = meta;
                return result;
            }
            else if (serviceOrder?.PaymentRecord?.IsSuccess == true)
            {
                meta.ErrorCode = ErrorCode.ORDER_SCAN_REPEAT.GetHashCode().ToString();
                meta.ErrorMsg = "订单已支付，不能重复支付";
                result.Meta = meta;
                return result;
            }

            // An order without a total cannot be charged, because ResetPaymentRecord reads
            // TotalPrice.Value.
            if (!serviceOrder.TotalPrice.HasValue) //继续检查可支付状态
            {
                meta.ErrorCode = ErrorCode.ORDER_ID_INVALID.GetHashCode().ToString();
                meta.ErrorMsg = "订单金额不确定，无法支付";
                result.Meta = meta;
                return result;
            }
            #endregion
            #region 4. 根据扫码情况前缀判断是微信还是支付宝，提交订单支付请求
            // The first two characters of the scan code choose the provider: a code beginning with
            // 13, for example, goes to WeChat Pay, and one beginning with 28 goes to Alipay.
            var wxpayCode = new string[] { "10", "11", "12", "13", "14", "15" };
            if (wxpayCode.Contains(scanCode.Substring(0, 2)))
            {
                var wxpayResult = TryWxpayPay(serviceOrder, iToken, scanCode, ref meta);
                // Anything other than SUCCESS here means a record or order lookup failed, or the
                // WeChat call threw, inside the process step, and that meta is returned as it is.
                if (meta.ErrorCode != ErrorCode.SUCCESS.GetHashCode().ToString())
                {
                    result.Meta = meta;
                    return result;
                }
                // With meta at SUCCESS, the provider status still decides the reply: FAILED uses
                // the provider's err_code_des when present, UNKNOWN reports a network problem, and
                // SUCCESS leaves meta as success.
                if (wxpayResult.Status == ResultEnum.FAILED)
                {
                    meta.ErrorCode = ErrorCode.ORDER_ID_INVALID.GetHashCode().ToString();
                    var err_code_des = wxpayResult.response.GetValue("err_code_des");
                    meta.ErrorMsg = err_code_des == null ? "微信支付失败" : err_code_des.ToString();
                    
                }
                else if (wxpayResult.Status == ResultEnum.UNKNOWN)
                {
                    meta.ErrorCode = ErrorCode.ORDER_ID_INVALID.GetHashCode().ToString();
                    meta.ErrorMsg = "请求微信支付时网络异常，请检查网络配置后重试。";
                }
            }
            else
            {
                // Mirrors the WeChat branch; on FAILED the message comes from the Alipay
                // response's SubMsg, with a fixed text used when SubMsg is blank.
                var alipayResult = TryAlipayPay(serviceOrder, iToken, scanCode, ref meta);
                if (meta.ErrorCode != ErrorCode.SUCCESS.GetHashCode().ToString())
                {
                    result.Meta = meta;
                    return result;
                }
                if (alipayResult.Status == ResultEnum.FAILED)
                {
                    meta.ErrorCode = ErrorCode.ORDER_ID_INVALID.GetHashCode().ToString();
                    string subMsg = alipayResult.response?.SubMsg;
                    meta.ErrorMsg = string.IsNullOrWhiteSpace(subMsg) ? "支付宝支付失败" : subMsg;
                }
                else if (alipayResult.Status == ResultEnum.UNKNOWN)
                {
                    meta.ErrorCode = ErrorCode.ORDER_ID_INVALID.GetHashCode().ToString();
                    meta.ErrorMsg = "请求支付宝支付时网络异常，请检查网络配置后重试。";
                }
            }
            result.Meta = meta;
            return result;
            #endregion
        }

        /// <summary>
        /// 微信扫描支付
        /// </summary>
        /// <param name="serviceOrder"></param>
        /// <param name="token"></param>
        /// <param name="scanCode"></param>
        private WxpayPayResult TryWxpayPay(
            ServiceOrder serviceOrder,
            IToken token,
            string scanCode,
            ref Meta meta)
        {
            // The rebuilt payment lines and the new scan record are saved in one transaction and
            // committed together before the provider is called.
            WxpayPayResult wxpayResult = new WxpayPayResult();
            IUnitOfWork db = Ioc.Kernel.Get<IUnitOfWork>();
            PaymentRecord paymentRecord = new PaymentRecord();
            ScanCodePay scanCodePay = new ScanCodePay();
            string needPay;
            using (ITransaction ts = db.BeginTransaction())
            {
                // Passing db as the unitOfWork constructor argument makes every processor and
                // repository resolved with param write through the same unit of work, and so
                // inside ts.
                ConstructorArgument param = new ConstructorArgument("unitOfWork", db, true);

                #region 重置支付记录

                // On a first attempt the order has no record, so one is created from freshly
                // computed lines. On later attempts the same record is kept, all its earlier lines
                // are set to Ignore and new lines are appended, so the record Id stays the same
                // across retries.
                if (serviceOrder.PaymentRecord == null)
                {
                    List<Payment> payments = ResetPaymentRecord(serviceOrder, param, PaymentModeEnum.WechatOfflinePayment);
                    paymentRecord = serviceOrder.CreatePaymentRecord(payments);
                    var paymentRecordProcessor = Ioc.Kernel.Get<PaymentRecordProcessor>(param);
                    paymentRecordProcessor.Create(paymentRecord);
                }
                else
                {
                    paymentRecord = serviceOrder.PaymentRecord;
                    foreach (Payment item in paymentRecord.Payments)
                    {
                        item.Startus = PaymentStatusEnum.Ignore;
                    }
                    List<Payment> payments = ResetPaymentRecord(serviceOrder, param, PaymentModeEnum.WechatOfflinePayment);
                    paymentRecord.Payments.AddRange(payments);
                    var paymentRecordProcessor = Ioc.Kernel.Get<PaymentRecordProcessor>(param);
                    paymentRecordProcessor.Edit(paymentRecord);
                }
                #endregion

                // The scan record is saved without a PaymentRecordId; the process step links it
                // after a successful charge.
                scanCodePay.CreateTime = DateTime.Now;
                scanCodePay.ScanCode = scanCode;
                scanCodePay.ScanModel = ScanModelEnum.Wxpay;
                Ioc.Kernel.Get<IScanCodePayRepository>(param).Save(scanCodePay);

                ts.Commit();
            }

            // Picks the line to charge: the first one in Payment status with the WeChat offline
            // mode. Earlier lines were set to Ignore above, so they are not picked; if nothing
            // matches, needPay is null.
            var payment = paymentRecord.Payments.FirstOrDefault(r => r.Startus == PaymentStatusEnum.Payment && r.PaymentMode == PaymentModeEnum.WechatOfflinePayment);
            needPay = payment?.AmountToBePaid?.Amount.ToString();

            // The record's integer Id is sent as the merchant order number. The transaction above
            // has already committed, so the charge runs in a separate unit of work.
            wxpayResult = this.ScanCodeWxpayProcess(paymentRecord.Id, scanCode, needPay, scanCodePay.Id, ref meta);

            return wxpayResult;
        }
        /// <summary>
        /// 支付宝扫描支付
        /// </summary>
        /// <param name="serviceOrder"></param>
        /// <param name="token"></param>
        /// <param name="scanCode"></param>
        private AlipayPayResult TryAlipayPay(
            ServiceOrder serviceOrder,
            IToken token,
            string scanCode,
            ref Meta meta)
        {
            // Same flow as TryWxpayPay, with AlipayOfflinePayment as the mode of the new charge
            // line and ScanModelEnum.Alipay on the scan record.
            AlipayPayResult result = new AlipayPayResult();
            IUnitOfWork db = Ioc.Kernel.Get<IUnitOfWork>();
            PaymentRecord paymentRecord = new PaymentRecord();
            ScanCodePay scanCodePay = new ScanCodePay();
            string needPay;
            using (ITransaction ts = db.BeginTransaction())
            {
                ConstructorArgument param = new ConstructorArgument("unitOfWork", db, true);

                #region 重置支付记录

                if (serviceOrder.PaymentRecord == null)
                {
                    List<Payment> payments = ResetPaymentRecord(serviceOrder, param, PaymentModeEnum.AlipayOfflinePayment);
                    paymentRecord = serviceOrder.CreatePaymentRecord(payments);
                    var paymentRecordProcessor = Ioc.Kernel.Get<PaymentRecordProcessor>(param);
                    paymentRecordProcessor.Create(paymentRecord);
                }
                else
                {
                    paymentRecord = serviceOrder.PaymentRecord;
                    foreach (Payment item in paymentRecord.Payments)
                    {
                        item.Startus = PaymentStatusEnum.Ignore;
                    }
                    List<Payment> payments = ResetPaymentRecord(serviceOrder, param, PaymentModeEnum.AlipayOfflinePayment);
                    paymentRecord.Payments.AddRange(payments);
                    var paymentRecordProcessor = Ioc.Kernel.Get<PaymentRecordProcessor>(param);
                    paymentRecordProcessor.Edit(paymentRecord);
                }
                #endregion

                scanCodePay.CreateTime = DateTime.Now;
                scanCodePay.ScanCode = scanCode;
                scanCodePay.ScanModel = ScanModelEnum.Alipay;
                Ioc.Kernel.Get<IScanCodePayRepository>(param).Save(scanCodePay);

                ts.Commit();
            }

            // The Alipay offline line still in Payment status supplies the amount, which is sent
            // to Alipay as the total_amount string.
            var payment = paymentRecord.Payments.FirstOrDefault(r => r.Startus == PaymentStatusEnum.Payment && r.PaymentMode == PaymentModeEnum.AlipayOfflinePayment);
            needPay = payment?.AmountToBePaid?.Amount.ToString();

            result = this.ScanCodeAlipayProcess(paymentRecord.Id, scanCode, needPay, scanCodePay.Id, ref meta);

            return result;
        }

        /// <summary>
        /// 当存在未完成支付时，重置支付金额（先将原支付记录过期）
        /// </summary>
        /// <param name="serviceOrder"></param>
        /// <returns></returns>
        private List<Payment> ResetPaymentRecord(ServiceOrder serviceOrder, ConstructorArgument argument, PaymentModeEnum payMode)
        {
            #region 组织订单金额

            // Builds at most two lines: an optional DiscountCard line and the line charged through
            // payMode. For example, a total of 100 with discount-card activities returning -20
            // gives a DiscountCard line of 20 and a charge line of 80.
            List<Payment> payments = new List<Payment>();

            var money = serviceOrder.TotalPrice.Value; //总金额

            Payment pay = null;

            #region 优惠卡金额

            decimal discountPay = 0;

            // Only activities linked to this order whose return type is DiscountCard count toward
            // the deduction.
            var orderActions = Ioc.Kernel.Get<IOrderActivityNgRepository>().Find(r => r.Order.Id == serviceOrder.Id && r.ActivityNg.ReturnType == ReturnTypeEnum.DiscountCard);

            // Summing an empty result gives 0, and the result is null only when Find returns null;
            // in both cases the > 0 test below adds no discount line.
            decimal? yhkPrice = orderActions?.Sum(r => r.ActivityNg.ReturnMoney);

            if (yhkPrice.HasValue)
            {
                // Math.Abs makes the deduction positive whatever sign ReturnMoney is stored with.
                discountPay = Math.Abs(yhkPrice.Value);
            }

            #endregion

            #region 优惠劵金额
            // The coupon deduction is fixed at zero here, so it never lowers needToPay.
            decimal couponsPay = 0;
            #endregion

            if (discountPay > 0)
            {
                pay = new Payment(PaymentModeEnum.DiscountCard, discountPay, null, PaymentTargetEnum.ToUser, false);
                payments.Add(pay);
            }

            decimal needToPay = money - discountPay - couponsPay;
            // The charge never falls below 0.01: a total of 15 with a discount of 20 gives -5,
            // which is raised to 0.01 so the provider still receives a positive amount.
            if (needToPay <= 0)
            {
                needToPay = 0.01M;
            }
            pay = new Payment(payMode, needToPay, null, PaymentTargetEnum.ToUser, false);

            payments.Add(pay);

            #endregion 

            return payments;
        }

        #region 支付宝支付异步回调处理
        /// <summary>
        /// 客户端扫码支付
        /// </summary>
        /// <param name="out_trade_no">订单交易号</param>
        /// <param name="scanCode">扫码内容</param>
        /// <param name="needPay">上次应付款</param>
        /// <returns></returns>
        private AlipayPayResult ScanCodeAlipayProcess(int out_trade_no, string scanCode, string needPay, int ScanCodePayId, ref Meta meta)
        {
            #region 支付宝支付异步回调
            // A fresh unit of work gives this charge and its settlement their own transaction,
            // separate from the one that rebuilt the payment lines.
            IUnitOfWork db = Ioc.Kernel.Get<IUnitOfWork>();
            ConstructorArgument argument = new ConstructorArgument("unitOfWork", db, true);
            var paymentRecordProcessor = Ioc.Kernel.Get<PaymentRecordProcessor>(argument);
            var paymentRecordRepository = Ioc.Kernel.Get<IPaymentRecordRepository>(argument);

            //处理业务
            AlipayPayResult result = new AlipayPayResult();
            using (ITransaction ts = db.BeginTransaction())
            {
                // Reloads the record by the Id passed as out_trade_no. The early returns below set
                // only ErrorCode, leave the transaction uncommitted and hand back an empty result.
                var paymentRecord = paymentRecordRepository.First(a => a.Id == out_trade_no);
                if (paymentRecord == null)
                {
                    meta.ErrorCode = ErrorCode.ORDER_ID_INVALID.GetHashCode().ToString();
                    return result;
                }
                var order = Ioc.Kernel.Get<IServiceOrderRepository>(argument).All
    .Include(a => a.Client)
    .Include(a => a.ServiceType)
    .Include(a => a.PaymentRecord)
    .FirstOrDefault(a => a.PaymentRecord.Id == paymentRecord.Id);

                if (order == null)
                {
                    meta.ErrorCode = ErrorCode.ORDER_ID_INVALID.GetHashCode().ToString();
                    return result;
                }

                if (order.ServiceType == null)
                {
                    meta.ErrorCode = ErrorCode.ORDER_ID_INVALID.GetHashCode().ToString();
                    return result;
                }

                // The enabled, not-deleted worker whose UserId matches the order's service
                // provider supplies the MerchantId sent as store_id; if there is no such worker,
                // store_id is null.
                var worker = Ioc.Kernel.Get<IWorkerRepository>(argument).All.FirstOrDefault(x => !x.IsDelete && x.IsEnable && x.UserId == order.ServiceProviderId);

                string merchantId = worker?.MerchantId?.ToString();

                var userService = Ioc.Kernel.Get<IUserRepository>(argument);

                // The provider's device id is passed to BuildPayContent as its terminal argument,
                // and the provider's user id goes in as its operatorId argument.
                string operatorId = userService.First(x => x.UserId == order.ServiceProviderId)?.MobileDevice?.DeviceId;

                // Alipay trade client built on every call from AlipayConfig, using JSON format,
                // version 1.0, RSA2 signing and UTF-8.
                IAlipayTradeService service = new AlipayTrade(AlipayConfig.ServerUrl, AlipayConfig.AppId, AlipayConfig.MerchantPrivateKey, "json", "1.0", "RSA2", AlipayConfig.AlipayPublicKey, "utf-8", AlipayConfig.EncyptKey);

                // (必填) 外部订单号，需要保证不重复
                string out_trade_no1 = out_trade_no.ToString();

                // (必填) 付款条码，用户支付宝钱包手机app点击“付款”产生的付款条码
                string auth_code = scanCode;

                // (必填) 订单总金额，单位为元，不能超过1亿元
                string total_amount = needPay;

                // (必填) 订单标题，粗略描述用户的支付目的。如“xxx品牌xxx门店当面付扫码消费”
                string subject = (order.ServiceType).Name;

                string body = (order.ServiceType).Name;

                string store_id = merchantId;

                AlipayTradePayContentBuilder builder = this.BuildPayContent(out_trade_no1, auth_code, total_amount, subject, body, store_id, order.ServiceProviderId?.ToString(), operatorId);
                // TradePay submits the barcode charge, and result.Status decides which of the two
                // transactional branches below runs.
                result = service.TradePay(builder);//扫码支付

                switch (result.Status)
                {
                    // On success, every line in the record, Ignore lines included, gets the Alipay
                    // trade number. The record is then marked paid with the amount Alipay reports,
                    // the order is settled and the scan record is linked, all before a single
                    // commit.
                    case ResultEnum.SUCCESS:
                        var trade_no = result.response.TradeNo;
                        var realTotal = result.response.TotalAmount;
                        foreach (Payment item in paymentRecord.Payments)
                        {
                            item.PaymentNumber = trade_no;
                        }

                        paymentRecordProcessor.ThirdPartyPaymentCallBack(paymentRecord, PaymentModeEnum.AlipayOfflinePayment, Convert.ToDecimal(realTotal));
                        Ioc.Kernel.Get<IOrderSettlementProcessor>(argument).SettleOrder(order);

                        // The scan record saved earlier is looked up by id. If it is not found, a
                        // new one is built from the same values, so the link to the payment record
                        // is still stored.
                        var scanCodePay = Ioc.Kernel.Get<IScanCodePayRepository>(argument).First(x => x.Id == ScanCodePayId);
                        if (scanCodePay == null)
                        {
                            scanCodePay = new ScanCodePay()
                            {
                                CreateTime = DateTime.Now,
                                PaymentRecordId = out_trade_no,
                                ScanCode = scanCode,
                                ScanModel = ScanModelEnum.Alipay
                            };
                        }
                        else
                        {
                            scanCodePay.PaymentRecordId = out_trade_no;
                        }
                        Ioc.Kernel.Get<IScanCodePayRepository>(argument).Save(scanCodePay);

                        ts.Commit();
                        // The SMS goes out only after the commit, so a failed notification cannot
                        // undo the payment.
                        PaySendSMS(order);
                        break;
                    // A failed or unknown charge hands the order to its own ResetPaymentRecord and
                    // saves it, and that change is committed in place of a settlement.
                    case ResultEnum.FAILED:
                    case ResultEnum.UNKNOWN:
                        order.ResetPaymentRecord();
                        Ioc.Kernel.Get<IServiceOrderRepository>(argument).Save(order);
                        ts.Commit();
                        break;
                }
            }
            // Meta becomes SUCCESS after either branch, FAILED and UNKNOWN included, so SUCCESS
            // here means the call finished and its status was handled; ScanCodePay reads
            // result.Status for the real outcome.
            meta.ErrorCode = ErrorCode.SUCCESS.GetHashCode().ToString();
            meta.ErrorMsg = ErrorCode.SUCCESS.GetDescriptionFromEnumValue();
            return result;

            #endregion       
        }

        #region 构造请求业务参数
        /// <summary>
        /// Fills the barcode pay request. seller_id stays null, subject and body are the service
        /// type name after a fixed prefix, and a timeout_express of 1m lets the trade expire after
        /// one minute unpaid.
        /// </summary>
        private AlipayTradePayContentBuilder BuildPayContent(
            string out_trade_no,
            string authCode,
            string needAmount,
            string subject,
            string body,
            string merchantId,
            string operatorId,
            string terminal)
        {
            // 创建当面付请求的Builder，设置请求参数
            AlipayTradePayContentBuilder builder = new AlipayTradePayContentBuilder();

            // Setting seller_id to null leaves the seller field empty in the request.
            builder.seller_id = null;
            builder.out_trade_no = out_trade_no;
            builder.auth_code = authCode;
            builder.total_amount = needAmount;
            builder.subject = "优居服务-" + subject;
            builder.timeout_express = "1m"; //订单1分钟未支付则超时
            builder.body = "优居服务-" + body;
            builder.store_id = merchantId;
            builder.operator_id = operatorId;
            builder.terminal_id = terminal;
            return builder;
        }
        #endregion
        #endregion

        #region 微信支付异步回调处理
        /// <summary>
        /// 客户端扫码支付
        /// </summary>
        /// <param name="out_trade_no">订单交易号</param>
        /// <param name="scanCode">扫码内容</param>
        /// <param name="needPay">上次应付款</param>
        /// <returns></returns>
        private WxpayPayResult ScanCodeWxpayProcess(int out_trade_no, string scanCode, string needPay, int ScanCodePayId, ref Meta meta)
        {
            #region 微信支付异步回调
            // Mirrors ScanCodeAlipayProcess with a fresh unit of work, but does no worker lookup,
            // so no store or merchant id is sent to WeChat Pay.
            IUnitOfWork db = Ioc.Kernel.Get<IUnitOfWork>();
            ConstructorArgument argument = new ConstructorArgument("unitOfWork", db, true);
            var paymentRecordProcessor = Ioc.Kernel.Get<PaymentRecordProcessor>(argument);
            var paymentRecordRepository = Ioc.Kernel.Get<IPaymentRecordRepository>(argument);

            //处理业务
            WxpayPayResult result = new WxpayPayResult();
            using (ITransaction ts = db.BeginTransaction())
            {
                var paymentRecord = paymentRecordRepository.First(a => a.Id == out_trade_no);
                if (paymentRecord == null)
                {
                    meta.ErrorCode = ErrorCode.ORDER_ID_INVALID.GetHashCode().ToString();
                    return result;
                }
                var order = Ioc.Kernel.Get<IServiceOrderRepository>(argument).All
.Include(a => a.Client)
.Include(a => a.ServiceType)
.Include(a => a.PaymentRecord)
.FirstOrDefault(a => a.PaymentRecord.Id == paymentRecord.Id);

                if (order == null)
                {
                    meta.ErrorCode = ErrorCode.ORDER_ID_INVALID.GetHashCode().ToString();
                    return result;
                }

                if (order.ServiceType == null)
                {
                    meta.ErrorCode = ErrorCode.ORDER_ID_INVALID.GetHashCode().ToString();
                    return result;
                }

                var userService = Ioc.Kernel.Get<IUserRepository>(argument);

                string operatorId = userService.First(x => x.UserId == order.ServiceProviderId)?.MobileDevice?.DeviceId;

                WxpayTradePayContentBuilder builder = new WxpayTradePayContentBuilder();
                builder.out_trade_no = out_trade_no.ToString();
                builder.auth_code = scanCode;
                builder.body = "优居服务-" + order.ServiceType.Name;
                // WeChat Pay takes whole fen, so needPay 12.34 becomes 1234; the int cast drops
                // any fraction beyond two decimals, so 12.345 also becomes 1234.
                builder.total_fee = (int)(decimal.Parse(needPay) * 100);
                builder.device_info = operatorId;
                try
                {
                    // If the call throws, the exception message goes into meta and the method
                    // returns with no status handling, leaving this transaction uncommitted.
                    result.response = WxpayTradeMicroPay.Run(builder);//扫码支付
                }
                catch (Exception ex)
                {
                    meta.ErrorCode = ErrorCode.ORDER_ID_INVALID.GetHashCode().ToString();
                    meta.ErrorMsg = ex.Message;
                    return result;
                }
                switch (result.Status)
                {
                    case ResultEnum.SUCCESS:
                        // The WeChat transaction_id becomes every line's PaymentNumber, and
                        // total_fee is turned back into yuan (1234 gives 12.34) before it is
                        // recorded as the paid amount.
                        var trade_no = result.response.GetValue("transaction_id").ToString();
                        var realTotal = Convert.ToDecimal(result.response.GetValue("total_fee")) / 100;
                        foreach (Payment item in paymentRecord.Payments)
                        {
                            item.PaymentNumber = trade_no;
                        }

                        paymentRecordProcessor.ThirdPartyPaymentCallBack(paymentRecord, PaymentModeEnum.WechatOfflinePayment, realTotal);
                        Ioc.Kernel.Get<IOrderSettlementProcessor>(argument).SettleOrder(order);

                        var scanCodePay = Ioc.Kernel.Get<IScanCodePayRepository>(argument).First(x => x.Id == ScanCodePayId);
                        if (scanCodePay == null)
                        {
                            scanCodePay = new ScanCodePay()
                            {
                                CreateTime = DateTime.Now,
                                PaymentRecordId = out_trade_no,
                                ScanCode = scanCode,
                                ScanModel = ScanModelEnum.Wxpay
                            };
                        }
                        else
                        {
                            scanCodePay.PaymentRecordId = out_trade_no;
                        }
                        Ioc.Kernel.Get<IScanCodePayRepository>(argument).Save(scanCodePay);
                        ts.Commit();
                        PaySendSMS(order);
                        break;
                    case ResultEnum.FAILED:
                    case ResultEnum.UNKNOWN:
                        order.ResetPaymentRecord();
                        Ioc.Kernel.Get<IServiceOrderRepository>(argument).Save(order);
                        ts.Commit();
                        break;
                }
            }
            meta.ErrorCode = ErrorCode.SUCCESS.GetHashCode().ToString();
            meta.ErrorMsg = ErrorCode.SUCCESS.GetDescriptionFromEnumValue();
            return result;
            #endregion
        }
        #endregion

        #endregion
        #region 付款处理成功
        /// <summary>
        /// Texts the order's worker that payment has arrived, using the haspay template filled with
        /// the start time as month, day and hour:minute, the service type name and the total price.
        /// All exceptions are swallowed, because the payment is already committed when this runs.
        /// </summary>
        private void PaySendSMS(ServiceOrder order)
        {
            try
            {
                ////发送公版短信-推送，付款信息
                var serviceProviderId = order?.ServiceProviderId;
                // If no worker matches the order's service provider, no message is sent.
                var worker = Ioc.Kernel.Get<IWorkerRepository>().Find(t => t.UserId == serviceProviderId).FirstOrDefault();
                if (worker != null)
                {
                    //付款成功通知帮佣
                    SMS.Instance.SendSMS(worker.PhoneNumber, string.Format(MessageHelper.GetMessageContent("haspay", "content"), string.Format("{0:MM月dd日HH:mm}", order.ServiceStartAt), order.ServiceType.Name, order.TotalPrice), false);
                }
            }
            catch (Exception)
            {

            }
        }
        #endregion

    }
}
