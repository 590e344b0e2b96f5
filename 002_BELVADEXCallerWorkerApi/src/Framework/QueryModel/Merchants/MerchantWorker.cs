/*
 * Read model for a merchant's worker in the worker list and worker detail. The constructor copies
 * the worker's own fields. It then runs separate repository queries for certifications, approved
 * tags and evaluation scores, so a list costs several queries per worker. Nested classes shape the
 * JSON sent to clients. WorkerServiceInfo is shared with service listings and keeps two flags out
 * of the JSON.
 */
using System.Collections.Generic;
using System.Linq;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.WorkerApi.Models.Merchants;
using DomainModel.Enum;
using DomainModel.Repository;
using Newtonsoft.Json;
using Ninject;

namespace BELVADEX.Caller.WorkerApi.Framework.QueryModel.Merchants
{
    /// <summary>
    /// 商户的工人（商户端工人列表、工人详情）
    /// </summary>
    public class MerchantWorker
    {
        public MerchantWorker(DomainModel.Aggregate.Worker worker, DomainModel.Aggregate.Merchant merchant)
        {
            Id = worker.Id;
            Name = worker.Name;
            Phone = worker.PhoneNumber;
            WorkingAge = worker.WorkLife;
            // 身份证号第 17 位为奇数是男（1），偶数是女（2），没有身份证号为 0
            string idCard = worker.IdentityCard ?? "";
            // Index 16 is the 17th character. Example: digit 7 gives 7 % 2 = 1, so 1; digit 4
            // gives 2. Any length other than 18 or a non-digit there gives 0.
            Gender = idCard.Length == 18 && char.IsDigit(idCard[16]) ? ((idCard[16] - '0') % 2 == 1 ? 1 : 2) : 0;
            if (!string.IsNullOrWhiteSpace(worker.HeadPortrait))
            {
                // The stored file name is prefixed with Head/ to form the path.
                Photos.Add(new MerchantWorkerPhoto { Type = PhotoTypeEnum.HEADIMG, Path = "Head/" + worker.HeadPortrait });
            }
            if (!string.IsNullOrWhiteSpace(worker.Location))
            {
                WorkCitys.Add(new MerchantWorkerCity { CityName = worker.Location });
            }
            // 商户招募的工人属于商户（企业）
            WorkerType = worker.MerchantId.HasValue ? (int)WorkerTypeEnum.COMPANY : (int)WorkerTypeEnum.PERSON;
            // Company is filled only for a merchant-linked worker, even when a merchant is passed
            // in.
            Company = worker.MerchantId.HasValue ? merchant : null;
            // IsClosed repeats the worker-wide AllowAcceptOrder for every service, and IsDeleted
            // mirrors each service link's deletion flag.
            Services = worker.Services.Select(x => new WorkerServiceInfo { ID = x.ServiceTypeId, IsDeleted = x.IsDelete, IsClosed = !worker.AllowAcceptOrder }).ToList();
            // Certifications without a work type are skipped. IsPassed is true only for the
            // Success status. Path and ParentId are not filled here, and neither are
            // TechnicalProfessionalLevel and Introduction.
            WorkerCertificateList = Ioc.Kernel.Get<IWorkerCertificationRepository>().Find(x => x.WorkerId == worker.Id && !x.IsDelete && x.WorkerSystemType != null)
                .Select(x => new MerchantWorkerCertificate
                {
                    IsPassed = x.ApplicationFormsStatus == ApplicationFormsStatusEnum.Success,
                    ServerTypeId = x.WorkerSystemType.Id,
                    TypeInfo = new MerchantWorkerCertificateType { Id = x.WorkerSystemType.Id, Name = x.WorkerSystemType.Name },
                    CertName = x.WorkerSystemType.Name
                }).ToList();
            // Includes only approved, live tags owned by the worker's user as a Worker, ordered by
            // their OrderBy field.
            WorkerTags = Ioc.Kernel.Get<ITagRepository>().Find(x => x.OwnerId == worker.UserId && x.OwnerType == UserType.Worker && x.ApplicationFormsStatus == ApplicationFormsStatusEnum.Success && !x.IsDelete)
                .OrderBy(x => x.OrderBy).Select(x => new MerchantWorkerTag { Name = x.TagName }).ToList();
            // 评分：客户评价星级的平均值（一位小数），没有评价为 0
            var scores = Ioc.Kernel.Get<IEvaluationRepository>().Find(x => x.OwnerId == worker.UserId && x.OwnerType != EvaluationOwnerTypeEnum.商户 && !x.IsDelete).Select(x => x.CommentStar.Score).ToList();
            // Evaluations whose owner type is merchant are excluded. Example: stars 4, 5 and 5
            // average 4.67 and round to 4.7. No evaluations give 0, which avoids Average on an
            // empty list.
            WorkerScore = scores.Count == 0 ? 0 : System.Math.Round(scores.Average(), 1);
        }

        public int Id { get; set; }

        public string Name { get; set; }

        public string Phone { get; set; }

        /// <summary>性别：1 男，2 女，0 未知</summary>
        public int Gender { get; set; }

        /// <summary>从业年限</summary>
        public int WorkingAge { get; set; }

        /// <summary>工人类型：1 个人，2 企业</summary>
        public int WorkerType { get; set; }

        /// <summary>所属企业</summary>
        public DomainModel.Aggregate.Merchant Company { get; set; }

        /// <summary>技术职称等级</summary>
        public int? TechnicalProfessionalLevel { get; set; }

        /// <summary>自我介绍</summary>
        public string Introduction { get; set; }

        public double WorkerScore { get; set; }

        public List<MerchantWorkerPhoto> Photos { get; set; } = new List<MerchantWorkerPhoto>();

        /// <summary>服务城市</summary>
        public List<MerchantWorkerCity> WorkCitys { get; set; } = new List<MerchantWorkerCity>();

        public List<WorkerServiceInfo> Services { get; set; }

        /// <summary>工种认证</summary>
        public List<MerchantWorkerCertificate> WorkerCertificateList { get; set; }

        public List<MerchantWorkerTag> WorkerTags { get; set; }

        public class MerchantWorkerPhoto
        {
            public PhotoTypeEnum Type { get; set; }

            /// <summary>Upload 目录下的路径</summary>
            public string Path { get; set; }
        }

        public class MerchantWorkerCity
        {
            public string CityName { get; set; }
        }

        public class MerchantWorkerCertificate
        {
            public bool IsPassed { get; set; }

            public int ServerTypeId { get; set; }

            public MerchantWorkerCertificateType TypeInfo { get; set; }

            public string CertName { get; set; }

            /// <summary>证书图片（Upload 目录下的路径）</summary>
            public string Path { get; set; }
        }

        public class MerchantWorkerCertificateType
        {
            public int Id { get; set; }

            public string Name { get; set; }

            /// <summary>上级工种</summary>
            public int ParentId { get; set; }
        }

        public class MerchantWorkerTag
        {
            public string Name { get; set; }
        }
    }

    /// <summary>
    /// 服务项目（商户/工人服务列表）；工人详情里为工人开通的服务及其是否关闭
    /// </summary>
    public class WorkerServiceInfo
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public string Url { get; set; }

        public int Status { get; set; }

        public string Context { get; set; }

        /// <summary>
        /// Isclosed is the serialized flag; IsClosed below differs only in case, is left out of
        /// JSON, and is the one the constructor above sets.
        /// </summary>
        public bool Isclosed { get; set; }

        public string Remark { get; set; }

        public string Price { get; set; }

        public int ParentId { get; set; }

        public List<MerchantWorkerService> ChildServiceList { get; set; }

        [JsonIgnore]
        public bool IsDeleted { get; set; }

        [JsonIgnore]
        public bool IsClosed { get; set; }
    }
}
