/*
 * Sends a push notification to a client's mobile device about an order: one method asks the client
 * to pay, and the other says the worker has left. Both take a dynamic request object and report
 * their outcome only through the ref Meta. Each check that fails sets its own error code and
 * message and returns early. Otherwise the method loads the order with its client and service type
 * and builds a link dictionary from Push.GetLinkToAppDic. It adds order parameters to that
 * dictionary and pushes one message to the single device stored on the client's logon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using Ninject;
using BELVADEX.Caller.DI;
using System.Transactions;
using DomainModel.Enum;
using DomainModel.Repository;
using DomainModel.Aggregate.OrderAggregate;
using DomainModel.Aggregate;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.Framework.Push;
using BELVADEX.Caller.Framework.BasicEnum;
namespace BELVADEX.Caller.WorkerApi.Framework.Order
{
    public partial class Info
    {
        /// <summary>
        /// Reads only OrderId from the request; no token is read. The message uses the service
        /// start time, the service type name and the total price, so an order whose TotalPrice or
        /// ServiceStartAt has no value throws at .Value instead of setting an error code.
        /// </summary>
        public void NotifyClientPay(dynamic obj, ref WebApiCommon.Meta meta)
        {
            // The null-conditional means a missing OrderId property and an empty string both give
            // ParameterError. A non-GUID string passes this check and then throws FormatException
            // in the Guid constructor below.
            if (string.IsNullOrEmpty(obj.OrderId?.ToString()))
            {
                meta.ErrorCode = ErrorCode.ParameterError.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.ParameterError.GetDescriptionFromEnumValue();
                return;
            }
            Guid orderId = new Guid(obj.OrderId.ToString());
            // Client and ServiceType are eagerly included because both are read below, and
            // FirstOrDefault gives null for an unknown id, which becomes NotFind.
            var orderModel = Ioc.Kernel.Get<IServiceOrderRepository>().All.Include(a => a.Client).Include(a => a.ServiceType).FirstOrDefault(a => a.Id == orderId);
            if (orderModel == null)
            {
                meta.ErrorCode = ErrorCode.NotFind.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.NotFind.GetDescriptionFromEnumValue();
                return;
            }
            var client = orderModel.Client.Logon;
            var push = new Push(BELVADEX.Caller.Framework.BasicEnum.UserTypeEnum.Client);
            // The dictionary from GetLinkToAppDic carries the payload's extra data. Dictionary.Add
            // throws ArgumentException if it already holds P_OrderId or P_ServiceName.
            Dictionary<string, string> dic = push.GetLinkToAppDic((int)ClientAppLinkEnum.ClientPayNoticeLink);
            dic.Add("P_OrderId", orderId.ToString());
            dic.Add("P_ServiceName", orderModel.ServiceType.Name);
            var serviceName = orderModel.ServiceType.Name;
            var worKerMoney = orderModel.TotalPrice.Value;
            // The time is rendered year first with a 24-hour clock and zero-padded fields.
            var workerDate = orderModel.ServiceStartAt.Value.ToString("yyyy/MM/dd HH:mm:ss");
            List<PushDevice> deviceIds = new List<PushDevice>();
            // The list always holds exactly one device. MobileDevice must be set on the logon or
            // this line throws NullReferenceException.
            deviceIds.Add(new PushDevice { PushDeviceId = client.MobileDevice.PushDeviceId, PushType = client.MobileDevice.DeviceType });
            push.PushSingle(deviceIds, "支付通知", string.Format("您预约{0}的“{1}”服务费用为{2}元，请及时支付哦", workerDate, serviceName, worKerMoney), dic);
            // Success is written after PushSingle returns; its outcome is not inspected here.
            meta.ErrorCode = ErrorCode.Success.GetHashCode().ToString();
            meta.ErrorMsg = ErrorCode.Success.GetDescriptionFromEnumValue();
        }

        /// <summary>
        /// The checks run in a fixed order: token present, token valid, OrderId present, worker
        /// found, then order assigned to the caller. Each failure returns with its own code, so the
        /// client is pushed to only when all of them pass.
        /// </summary>
        public void NotifyClientGoneOut(dynamic obj, ref WebApiCommon.Meta meta)
        {
            string tokenStr = (string)obj.Token?.ToString();
            string orderIdStr = (string)obj.OrderId?.ToString();
            if (string.IsNullOrEmpty(tokenStr))
            {
                meta.ErrorCode = ErrorCode.LoginTokenError.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.LoginTokenError.GetDescriptionFromEnumValue();
                return;
            }
            else
            {
                // VerifyToken also gets meta by ref; on a null result LoginTokenError is written
                // over whatever it set.
                var token = new BELVADEX.Caller.WorkerApi.Framework.Common.Helper().VerifyToken(tokenStr, ref meta);
                if (token == null)
                {
                    meta.ErrorCode = ErrorCode.LoginTokenError.GetHashCode().ToString();
                    meta.ErrorMsg = ErrorCode.LoginTokenError.GetDescriptionFromEnumValue();
                    return;
                }
                else
                {
                    if (string.IsNullOrEmpty(orderIdStr))
                    {
                        meta.ErrorCode = ErrorCode.ParameterError.GetHashCode().ToString();
                        meta.ErrorMsg = ErrorCode.ParameterError.GetDescriptionFromEnumValue();
                        return;
                    }
                    else
                    {
                        // Only workers not flagged IsDelete whose UserId equals the token's user
                        // are considered.
                        var worker = Ioc.Kernel.Get<IWorkerRepository>().First(x => !x.IsDelete && x.UserId == token.UserId);
                        if (worker == null)
                        {
                            meta.ErrorCode = ErrorCode.MontherWorkerExists.GetHashCode().ToString();
                            meta.ErrorMsg = ErrorCode.MontherWorkerExists.GetDescriptionFromEnumValue();
                            return;
                        }
                        Guid orderId = new Guid(orderIdStr);

                        // An order matches only if it is assigned to the caller. Either the
                        // provider type is 员工 and ServiceProviderId is the caller, or the provider
                        // type is 服务商 and AssignedToWorker is the caller. && binds tighter than
                        // ||, so each pair forms one alternative.
                        var order = Ioc.Kernel.Get<IServiceOrderRepository>().All.Include(a => a.Client).Include(a => a.ServiceType).FirstOrDefault(a => a.Id == orderId && (a.ServiceProviderType == UserTypeEnum.员工 && a.ServiceProviderId == token.UserId || a.ServiceProviderType == UserTypeEnum.服务商 && a.AssignedToWorker == token.UserId));
                        if (order == null)
                        {
                            meta.ErrorCode = ErrorCode.NotFind.GetHashCode().ToString();
                            meta.ErrorMsg = ErrorCode.NotFind.GetDescriptionFromEnumValue();
                            return;
                        }

                        // When a live service property exists for this service type, the shown
                        // name becomes the product name with the property name in parentheses,
                        // e.g. product A with property B gives A(B). Otherwise the plain service
                        // type name is kept.
                        var productModel = Ioc.Kernel.Get<DomainModel.Repository.NewService.IServicePropertyRepository>().All.Include(a => a.ServiceProduct).FirstOrDefault(a => !a.IsDelete && a.ServiceTypeId == order.ServiceType.Id);
                        var serviceName = order.ServiceType.Name;
                        if (productModel != null)
                        {
                            serviceName = string.Format("{0}({1})", productModel.ServiceProduct.Name, productModel.Name);
                        }

                        var clientModel = order.Client.Logon;

                        var push = new Push(BELVADEX.Caller.Framework.BasicEnum.UserTypeEnum.Client);
                        Dictionary<string, string> dic = push.GetLinkToAppDic((int)ClientAppLinkEnum.ClientWorkerGoneoutLink);
                        dic.Add("OrderId", orderId.ToString());
                        // IsKdEOrder is "1" for service type id 26, "2" for 137, and "0" for any
                        // other id.
                        dic.Add("IsKdEOrder", order.ServiceType.Id == 26 ? "1" : ( order.ServiceType.Id == 137 ? "2" : "0"));
                        List<PushDevice> deviceIds = new List<PushDevice>();
                        deviceIds.Add(new PushDevice { PushDeviceId = clientModel.MobileDevice.PushDeviceId, PushType = clientModel.MobileDevice.DeviceType });
                        push.PushSingle(deviceIds, "工人出门通知", string.Format("您的{0}订单，工人已经出门，准备前往约定地点为您服务。",
                            serviceName), dic);
                        meta.ErrorCode = ErrorCode.Success.GetHashCode().ToString();
                        meta.ErrorMsg = ErrorCode.Success.GetDescriptionFromEnumValue();
                    }
                }
            }
        }
    }
}
