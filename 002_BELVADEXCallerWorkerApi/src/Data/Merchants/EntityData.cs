/*
 * Serves the merchant order list and its counts from the in-memory database, plus a token check
 * for merchants. Orders selects a merchant's orders by mapping the merchant Id to its UserId and
 * filtering by status. GetMerchantOrderList pages those orders, and MerchantOrderRecord then turns
 * each order into a flat record, looking up the assigned worker and who cancelled.
 * SecurityAgent.GetToken checks a token key and its undeleted merchant, leaving the failure reason
 * in a per-thread LastError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELVADEX.Caller.Framework.Utils;
using DomainModel.Aggregate;
using DomainModel.Aggregate.OrderAggregate;
using DomainModel.Enum;
using SqlServerStandIn;

namespace BELVADEX.Caller.Data.Merchants
{
    /// <summary>
    /// 商户订单的数据（旧版接口）：商户的订单、商户、原始查询
    /// </summary>
    public class EntityData
    {
        /// <summary>数据库（原始查询）</summary>
        public InMemoryDatabase Database => InMemoryDatabase.Instance;

        /// <summary>商户</summary>
        public IQueryable<MerchantRecord> Merchants => new Repository<Merchant>().All.Where(m => !m.IsDelete)
            .Select(m => new MerchantRecord { ID = m.Id, ParentID = m.ParentID, Name = m.Name, MasterMerchantID = m.MasterMerchantID });

        /// <summary>
        /// 商户的订单（商户未删除的），新的在前；status 为 -1 时不按状态筛选
        /// </summary>
        public List<MerchantOrderRecord> GetMerchantOrderList(int merchantId, int pageSize, int pageNumber, int status)
        {
            // Sorts newest first, then skips (pageNumber - 1) * pageSize: pageSize 10 and
            // pageNumber 3 skip 20 and return orders 21 to 30. The page is materialized before the
            // records are built because the constructor runs its own repository lookups.
            return Orders(merchantId, status).OrderByDescending(x => x.CreateTime).Skip((pageNumber - 1) * pageSize).Take(pageSize)
                .ToList().Select(x => new MerchantOrderRecord(x, merchantId)).ToList();
        }

        /// <summary>
        /// 订单数：Count 为该状态的订单数，StatusCount 为商户全部订单数
        /// </summary>
        public OrderListCount GetOrderListCount(int merchantId, int status)
        {
            // Runs two separate queries. StatusCount passes -1, so it counts every non-hidden
            // order of the merchant regardless of status.
            return new OrderListCount { Count = Orders(merchantId, status).Count(), StatusCount = Orders(merchantId, -1).Count() };
        }

        private static IQueryable<ServiceOrder> Orders(int merchantId, int status)
        {
            var merchant = new Repository<Merchant>().First(x => x.Id == merchantId);
            // An unknown merchant Id gives 0, so only orders whose ServiceProviderId is 0 would
            // match.
            int userId = merchant?.UserId ?? 0;
            // Orders are tied to the merchant through its user account, and orders with
            // MerchantDeleted set are left out.
            var query = new Repository<ServiceOrder>().All.Where(x => x.ServiceProviderType == BELVADEX.Caller.Framework.BasicEnum.UserTypeEnum.Merchant
                && x.ServiceProviderId == userId && !x.MerchantDeleted);
            // The status is compared as its integer value; -1 means no status filter.
            return status == -1 ? query : query.Where(x => (int)x.Status == status);
        }
    }

    /// <summary>
    /// 订单数
    /// </summary>
    public class OrderListCount
    {
        public int Count { get; set; }

        public int StatusCount { get; set; }
    }

    /// <summary>
    /// 商户（旧版接口的字段）
    /// </summary>
    public class MerchantRecord
    {
        public int ID { get; set; }

        public int? ParentID { get; set; }

        public string Name { get; set; }

        public long? MasterMerchantID { get; set; }
    }

    /// <summary>
    /// 商户订单（旧版接口的字段）
    /// </summary>
    public class MerchantOrderRecord
    {
        public MerchantOrderRecord(ServiceOrder order, int merchantId)
        {
            ID = order.Id;
            Number = order.OrderCode;
            Status = order.Status;
            MerchantID = merchantId;
            CreateTime = order.CreateTime;
            QuotedPrice = order.TotalPrice;
            // The final price wins when set: FinalPrice null and TotalPrice 80 gives 80.
            TotalAmount = order.FinalPrice ?? order.TotalPrice;
            LinkName = order.Contact;
            LinkAddress = order.ServiceAddress1_OneTime;
            LinkPhone = order.PhoneNumber;
            Remark = order.ServiceContent;
            ServiceTime = order.ServiceStartAt;
            // Each order maps to exactly one service line. Quantity falls back to 1 when Total is
            // null.
            Services = new List<MerchantOrderServiceRecord>
            {
                new MerchantOrderServiceRecord { Name = order.ServiceType?.Name, Quantity = order.Total ?? 1, MasterServiceID = order.ServiceTypeId?.ToString() }
            };
            // Every note gets the requesting merchant's Id as OperatorID, whoever wrote it.
            OrderNoteList = order.Notes.Select(x => new MerchantOrderNoteRecord { ID = x.Id, Content = x.Content, CreateTime = x.CreateTime, OperatorID = merchantId }).ToList();
            if (order.AssignedToWorker.HasValue)
            {
                // AssignedToWorker holds a user Id, so the worker is found by UserId.
                // WorkerMasterID is that worker's merchant.
                var worker = new Repository<DomainModel.Aggregate.Worker>().First(x => x.UserId == order.AssignedToWorker.Value);
                SalesPersonName = worker?.Name;
                WorkerMasterID = worker?.MerchantId;
            }
            if (order.Status == OrderStatusEnum.Cancelled)
            {
                // Only the most recent cancel record decides who cancelled.
                var record = order.OperatingRecords.LastOrDefault(x => x.OperatingType == OrderOperatingEnum.Cancel);
                var provider = new Repository<Merchant>().First(x => x.Id == merchantId);
                // No record or no operator means System. The merchant's own user or the assigned
                // worker means Merchant, and anyone else means User. For example, an operator
                // equal to AssignedToWorker gives Merchant.
                CancelResult = record?.OperatorId == null ? CancelByEnum.System
                    : record.OperatorId == provider?.UserId || record.OperatorId == order.AssignedToWorker ? CancelByEnum.Merchant
                    : CancelByEnum.User;
            }
        }

        public Guid ID { get; set; }

        /// <summary>订单号</summary>
        public string Number { get; set; }

        public OrderStatusEnum Status { get; set; }

        /// <summary>取消方（未取消为 null）</summary>
        public CancelByEnum? CancelResult { get; set; }

        public int MerchantID { get; set; }

        /// <summary>指派的骑士所属的商户</summary>
        public int? WorkerMasterID { get; set; }

        public DateTime CreateTime { get; set; }

        /// <summary>报价</summary>
        public decimal? QuotedPrice { get; set; }

        public decimal? TotalAmount { get; set; }

        public List<MerchantOrderServiceRecord> Services { get; set; }

        public string LinkName { get; set; }

        public string LinkAddress { get; set; }

        public int? LinkAddressBuildingID { get; set; }

        public string LinkPhone { get; set; }

        /// <summary>指派的骑士</summary>
        public string SalesPersonName { get; set; }

        public string Remark { get; set; }

        public DateTime? ServiceTime { get; set; }

        public List<MerchantOrderNoteRecord> OrderNoteList { get; set; }

        public string GetStatusDescription()
        {
            return Status.GetDescriptionFromEnumValue();
        }
    }

    /// <summary>
    /// 订单的服务项目
    /// </summary>
    public class MerchantOrderServiceRecord
    {
        public string Name { get; set; }

        public int Quantity { get; set; }

        /// <summary>服务类型 Id</summary>
        public string MasterServiceID { get; set; }

        /// <summary>增项（“服务属性Id|名称”，逗号分隔）</summary>
        public string AdditionalItems { get; set; }
    }

    /// <summary>
    /// 订单备注
    /// </summary>
    public class MerchantOrderNoteRecord
    {
        public int ID { get; set; }

        public string Content { get; set; }

        public DateTime CreateTime { get; set; }

        /// <summary>写备注的商户</summary>
        public int OperatorID { get; set; }
    }

    /// <summary>
    /// 登录令牌的校验（旧版接口）：令牌与其商户
    /// </summary>
    public static class SecurityAgent
    {
        /// <summary>
        /// ThreadStatic gives each thread its own value, so LastError must be read on the thread
        /// that called GetToken. A successful call does not clear it.
        /// </summary>
        [ThreadStatic]
        private static string lastError;

        /// <summary>上次校验失败的原因</summary>
        public static string LastError => lastError;

        /// <summary>
        /// 有效的商户令牌；无效或不是商户时为 null，原因见 LastError
        /// </summary>
        public static MerchantToken GetToken(string key)
        {
            // The repository is queried before the key is checked for emptiness; an empty key or a
            // token without a Key is rejected either way.
            var token = BELVADEX.Caller.DI.Ioc.Get<BELVADEX.Caller.Framework.Token.ITokenRepository>().First(key);
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(token?.Key))
            {
                lastError = ErrorCode.非法token.GetDescriptionFromEnumValue();
                return null;
            }
            // Only IsDelete is checked here, not whether the merchant is enabled.
            var merchant = new Repository<Merchant>().First(x => !x.IsDelete && x.UserId == token.UserId);
            if (merchant == null)
            {
                lastError = ErrorCode.MerchantNotExist.GetDescriptionFromEnumValue();
                return null;
            }
            return new MerchantToken
            {
                Key = token.Key,
                UserId = token.UserId,
                Merchant = new MerchantRecord { ID = merchant.Id, ParentID = merchant.ParentID, Name = merchant.Name, MasterMerchantID = merchant.MasterMerchantID }
            };
        }
    }

    /// <summary>
    /// 商户的登录令牌
    /// </summary>
    public class MerchantToken : BELVADEX.Caller.Framework.Token.IToken
    {
        public string Key { get; set; }

        public int UserId { get; set; }

        public MerchantRecord Merchant { get; set; }
    }
}
