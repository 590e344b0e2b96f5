/*
 * Places a merchant's order in three steps. The token and body become a ServiceOrder, the
 * merchant's balance is checked against the contract property for the first detail's service item
 * and city, and then the order manager creates the order. A balance problem either stops the
 * request with Status.Fail or only adds warning text to the shared meta, which comes back with
 * every response. Any exception, including one from parsing or deserializing, gives Status.Fail
 * with the exception message.
 */
using System;
using System.Threading.Tasks;
using System.Web.Http;
using WebApiCommon;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.WorkerApi.Models.Merchants.Orders;
using Newtonsoft.Json.Linq;
using BELVADEX.Caller.DI;
using DomainModel.Aggregate.OrderAggregate;
using System.Web;
using DomainModel.Aggregate.NewServiceAggregate;
using DomainModel.Aggregate;
using Status = WebApiCommon.StatusCodeEnum;
namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
    public partial class MerchantOrderController : ApiController
    {
        /// <summary>
        /// 商家下单
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<BaseResponse<MerchantOrderResponse>> PostCreateOrder([FromBody] JObject obj)
        {
            BaseResponse<MerchantOrderResponse> res = new BaseResponse<MerchantOrderResponse>();
            // One meta collects every message, so low-balance warnings reach the caller alongside
            // a success or a later failure.
            Meta meta = new Meta();

            try
            {
                var token = GetToken();
                var id = Guid.Parse(token.Payload);
                var order = JsonNetSerializer.Deserialize<ServiceOrder>(obj);
                
                #region 判断商家账户余额

                string id1 = token.MerchantId.ToString();//商家Id
                // Only the first detail's service item is checked, and an empty
                // ServiceOrderDetails list throws here, ending in the catch as a failure.
                string id2 = order.ServiceOrderDetails[0].MerchantWorkerServiceItemId;//服务Id
                string id3 = order.CityId;//所属城市
 
                // If any of the three ids is empty, the balance check is skipped entirely and the
                // order is created anyway.
                if (!string.IsNullOrEmpty(id1) && !string.IsNullOrEmpty(id2) && !string.IsNullOrEmpty(id3))
                {
                    var merchant = await MerchantManager.GetById(id1);
                    var property = await ServicePropertyManager.GetByMWSI(id2, id3);
                    if (merchant != null && merchant.Account != null && property != null)
                    {
                        // Only a balance of zero or below refuses the order. For example, a
                        // balance of 30 against a deposit of 40 passes here, collects both
                        // warnings below and goes on.
                        if (merchant.Account.Balance <= 0)
                        {
                            res.Code = Status.Fail;
                            res.Meta = meta;
                            meta.ErrorMessages.Add("你的账户余额为0，请先充值");
                            return await Task.FromResult(res);
                        }
                        else
                        {
                            if (merchant.Account.Balance < 50) //余额不足50元警告
                            {
                                meta.ErrorMessages.Add("您的账户余额已低于50元，请及时充值");
                            }
                            if (property.DepositMoney > merchant.Account.Balance) //合同预扣费与账户余额的对比
                            {
                                meta.ErrorMessages.Add("您的账户余额小于合同中【预支付金额】，请及时充值");
                            }                           
                        }
                    }
                    else
                    {
                        // A missing merchant, account or property is refused as if the balance
                        // were zero.
                        res.Code = Status.Fail;
                        res.Meta = meta;
                        meta.ErrorMessages.Add("该商家余额为0，无法下单");
                        return  await Task.FromResult(res);
                    }
                }
                #endregion             

                foreach (var item in order.ServiceOrderDetails)
                {
                    item.FoundTime = DateTime.Now;
                }

                var orderRes = await OrderManager.MCreateNewOrder(order, token);

                // A null result or one without an Id is returned as a failure, along with any
                // warnings already collected.
                if (orderRes == null || string.IsNullOrEmpty(orderRes.Id))
                {
                    res.Code = Status.Fail;
                    res.Meta = meta;
                    return await Task.FromResult(res);
                }

                MerchantOrderResponse response = new MerchantOrderResponse()
                {
                    OrderNO = orderRes.No,
                    OrderId = orderRes.Id
                };

                res.Code = Status.Success;
                res.Meta = meta;
                res.Data = response;
                return await Task.FromResult(res);
            }
            catch (Exception e)
            {
                res.Code = Status.Fail;
                res.Meta = meta;
                meta.ErrorMessages.Add(e.Message);
                return await Task.FromResult(res);
            }
        }

    }
}
