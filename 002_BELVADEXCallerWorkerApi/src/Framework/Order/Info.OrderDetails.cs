/*
 * Builds the order detail response a worker sees for one order. After the token check, it loads in
 * turn the worker, the order with its related data, and a live service property for the order's
 * service type. If any of these is missing, the method sets an error code and returns null. The
 * response is built from the order, the worker's user type, the caller's version and the worker's
 * merchant id.
 */
using Ninject;
using System;
using System.Data.Entity;
using System.Linq;
using WebApiCommon;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Common.Wxpay.lib;
using BELVADEX.Caller.WorkerApi.Framework.Common;

namespace BELVADEX.Caller.WorkerApi.Framework.Order
{
	public partial class Info
	{
		/// <summary>
		/// Returns null on every handled failure and the response object only on success.
		/// </summary>
		public Models.Order.OrderDetailResponse GetOrderDetails(dynamic obj, int version, ref Meta meta)
		{
			BELVADEX.Caller.Framework.Token.IToken token = new Helper().VerifyToken(obj.Token?.ToString(), ref meta);
			if (token == null)
			{
				meta.ErrorCode = Convert.ToString((int)DomainModel.Enum.ErrorCode.TokenInvalid);
				meta.ErrorMsg = DomainModel.Enum.ErrorCode.TokenInvalid.GetDescriptionFromEnumValue();
				return null;
			}
			try
			{
				//判断工人
				var worker = Ioc.Kernel.Get<DomainModel.Repository.IWorkerRepository>().First(t => t.UserId == token.UserId);
				if (worker == null)
				{
					meta.ErrorCode = Convert.ToString((int)DomainModel.Enum.ErrorCode.WorkerIsNoExist);
					meta.ErrorMsg = DomainModel.Enum.ErrorCode.WorkerIsNoExist.GetDescriptionFromEnumValue();
					return null;
				}
				//判断服务订单是否存在
				Guid id = new Guid(obj.OrderId.ToString());
				var order = Ioc.Kernel.Get<DomainModel.Repository.IServiceOrderRepository>().All
					.Include(o => o.Refunds)
					.Include(o => o.ServiceType)
					.Include(o => o.Notes)
					.Include(o => o.Pictures)
					.Include(o => o.OperatingRecords)
					.Include(o => o.Evaluation)
					.Include(o => o.PaymentRecord)
					.Include(o => o.Coupon)
					.Include(o => o.Client)
					.Include(o => o.Agent)
					.Include(o => o.Activity)
					.FirstOrDefault(t => t.Id == id);
				if (order == null)
				{
					meta.ErrorCode = Convert.ToString((int)DomainModel.Enum.ErrorCode.ServiceOrderIsNoEist);
					meta.ErrorMsg = DomainModel.Enum.ErrorCode.ServiceOrderIsNoEist.GetDescriptionFromEnumValue();
					return null;
				}

                // Refunds is reloaded from its own repository after the Include above. The
                // collection is replaced with every refund form whose Order id matches this order.
                order.Refunds = Ioc.Kernel.Get<DomainModel.Repository.IOrderRefundApplilcationFormsRepository>().Find(x => x.Order.Id == order.Id).ToList();

				//判断该服务下的服务品类是否存在
				if (order.ServiceType == null)
				{
					meta.ErrorCode = Convert.ToString((int)DomainModel.Enum.ErrorCode.NotExist);
					meta.ErrorMsg = "订单服务品类不存在";
					return null;
				}
				//判断服务品类属性是否存在
				var servicePropert = Ioc.Kernel.Get<DomainModel.Repository.NewService.IServicePropertyRepository>().All
						.Include(x => x.ServiceProduct)
						.Include(x => x.ServicePropertyPrices)
						.FirstOrDefault(x => x.IsDelete == false && x.ServiceTypeId == order.ServiceType.Id);
				// The property found is not passed on. It only refuses orders whose service type
				// has no live property, with the same message as a missing service type.
				if (servicePropert == null)
				{
					meta.ErrorCode = Convert.ToString((int)DomainModel.Enum.ErrorCode.NotExist);
					meta.ErrorMsg = "订单服务品类不存在";
					return null;
				}
				//返回服务订单详情
				var orderDetailResponse = new Models.Order.OrderDetailResponse(order, (BELVADEX.Caller.Framework.BasicEnum.UserTypeEnum)worker.UserType, version, worker.MerchantId);
				meta.ErrorCode = Convert.ToString((int)DomainModel.Enum.ErrorCode.Success);
				meta.ErrorMsg = DomainModel.Enum.ErrorCode.Success.GetDescriptionFromEnumValue();

				return orderDetailResponse;
			}
			catch (Exception ex)
			{
				// A non-GUID OrderId also lands here. Only the message is logged before the
				// exception is rethrown.
				Log.Error("工人调用WorkerApi获取订单详情", ex.Message);
				throw;
			}
		}
	}
}
