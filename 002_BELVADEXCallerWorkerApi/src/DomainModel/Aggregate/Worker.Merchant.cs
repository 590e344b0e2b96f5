/*
 * Adds a status, worker code, identity number, creation time, identity-card pictures and offered
 * services to Worker, and defines the picture and service rows, each keyed by WorkerId. A new
 * Worker starts with Status set to WorkerStatus.Verified rather than 0. Both collections start
 * empty, so code can add to them without a null check.
 */
using System;
using System.Collections.Generic;
using DomainModel.Contract;
using DomainModel.Enum;

namespace DomainModel.Aggregate
{
    public partial class Worker
    {
        /// <summary>审核状态（WorkerStatus：1 已审核）</summary>
        public int Status { get; set; } = WorkerStatus.Verified;

        /// <summary>工人编码</summary>
        public string WorkerCode { get; set; }

        /// <summary>身份证号</summary>
        public string IdentityCard { get; set; }

        public DateTime CreateTime { get; set; }

        /// <summary>身份证照片</summary>
        public List<WorkerPicture> IdentityCardPicture { get; set; } = new List<WorkerPicture>();

        /// <summary>服务</summary>
        public ICollection<WorkerService> Services { get; set; } = new List<WorkerService>();
    }

    /// <summary>
    /// 工人图片
    /// </summary>
    public class WorkerPicture : IPicture
    {
        public int Id { get; set; }

        public int WorkerId { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// 工人服务
    /// </summary>
    public class WorkerService
    {
        /// <summary>
        /// Declaring the two-argument constructor removes the implicit parameterless one, so this
        /// constructor keeps object initializers and parameterless construction working.
        /// </summary>
        public WorkerService()
        {
        }

        /// <summary>
        /// 按服务分类给工人开通服务
        /// </summary>
        public WorkerService(int categoryId, int workerId)
        {
            CategoryId = categoryId;
            // ServiceTypeId gets the same value as CategoryId. For example, new WorkerService(5,
            // 12) yields CategoryId 5, ServiceTypeId 5, WorkerId 12, Price 0 and a null settle
            // ratio.
            ServiceTypeId = categoryId;
            WorkerId = workerId;
        }

        public int Id { get; set; }

        public int WorkerId { get; set; }

        /// <summary>服务分类</summary>
        public int CategoryId { get; set; }

        public int ServiceTypeId { get; set; }

        /// <summary>师傅的服务单价</summary>
        public decimal Price { get; set; }

        public ServicePriceTypeEnum? PriceType { get; set; }

        public PriceCalcuTypeEnum PriceCalcuType { get; set; }

        /// <summary>该服务的分成比例</summary>
        public decimal? ServiceTypeSettleRatio { get; set; }

        public bool IsDelete { get; set; }
    }
}
