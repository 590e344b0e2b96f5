/*
 * Builds a worker profile view model from a domain Worker aggregate. It uses the Ninject kernel to
 * resolve repositories, finds the worker's latest non-deleted registration application form and
 * that form's newest audit log entry, and derives the audit status text and remark from them. All
 * other properties are copied or formatted from the worker itself. A null worker leaves every
 * property at its default.
 */
using DomainModel.Aggregate;
using DomainModel.Enum;
using DomainModel.Repository;
using Ninject;
using System.Collections.Generic;
using System.Linq;

namespace BELVADEX.Caller.WorkerApi.Models.Merchants
{
    public partial class MerchantWorkerInfo
    {
        public MerchantWorkerInfo(DomainModel.Aggregate.Worker workerInfo)
        {
            if (workerInfo != null)
            {
                // Picks the non-deleted form with the greatest ApplicationFormsCreateDate for this
                // worker, or null when the worker has none.
                var registerApplicationForm = DI.Ioc.Kernel.Get<IWorkerRegisterApplicationFormsRepository>().Find(x => !x.IsDelete && x.WorkerId == workerInfo.Id).OrderByDescending(x => x.ApplicationFormsCreateDate).FirstOrDefault();
                // With no form, AuditStatus and AuditRemark stay null rather than showing as
                // pending.
                if (registerApplicationForm != null)
                {
                    var isRejected = registerApplicationForm == null ? false : registerApplicationForm.ApplicationFormsStatus == ApplicationFormsStatusEnum.AuditFail;
                    // AuditFail maps to the rejected text, Done to the passed text, and any other
                    // status to the in-review text.
                    AuditStatus = isRejected ? "审核不通过" : (registerApplicationForm == null ? false : registerApplicationForm.ApplicationFormsStatus == ApplicationFormsStatusEnum.Done) ? "已通过" : "审核中";
                    // The newest log entry by CreateTime on the form's AuditFlowId supplies the
                    // remark; with no entry the remark stays null.
                    var auditLog = DI.Ioc.Kernel.Get<IAuditLogRepository>().Find(x => x.AuditFlowId == registerApplicationForm.AuditFlowId).OrderByDescending(x => x.CreateTime).FirstOrDefault();
                    AuditRemark = auditLog != null ? auditLog.AuditAdvice : null;
                }
                Name = workerInfo.Name;
                PhoneNumber = workerInfo.PhoneNumber;
                // Stores the enum's GetHashCode() result as text, which for an int-backed enum is
                // its numeric value.
                Status = workerInfo.Status.GetHashCode().ToString();
                WorkerCode = workerInfo.WorkerCode;
                WorkerId = workerInfo.Id.ToString();
                YearOfWorker = workerInfo.WorkLife.ToString();
                // The head portrait name is appended straight to the thumbnail prefix, with no
                // separator added.
                HeaderPic = WebApiCommon.PicturePath.HeadThumbnailPicturePath1x1 + workerInfo.HeadPortrait;
                // Life pictures come first, then work pictures, and the combined list is exposed
                // through LifePicture.
                var pics = new List<WorkerPicture>();
                pics.AddRange(workerInfo.LifePictures.Select(p => new WorkerPicture { Name = p.Name }));
                pics.AddRange(workerInfo.WorkPictures.Select(p => new WorkerPicture { Name = p.Name }));
                LifePicture = new WorkerPhotoInfo(pics);
                IdCardNumber = workerInfo.IdentityCard;

                IdCardPictrue = new WorkerPhotoInfo(workerInfo.IdentityCardPicture);

                // Deleted services are skipped; if Services is null, a null list is passed on to
                // NewServiceInfo.
                var serviceTypeIds = workerInfo.Services?.Where(x => !x.IsDelete).Select(x => x.ServiceTypeId).ToList();
                ServiceInfo = new NewServiceInfo(serviceTypeIds);
            }
        }

        /// <summary>
        /// 工师Id
        /// </summary>
        public string WorkerId { get; set; }

        /// <summary>
        /// 工师姓名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 工师编码
        /// </summary>
        public string WorkerCode { get; set; }

        /// <summary>
        /// 手机号码
        /// </summary>
        public string PhoneNumber { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// 审核状态
        /// </summary>
        public string AuditStatus { get; set; }

        /// <summary>
        /// 审核备注
        /// </summary>
        public string AuditRemark { get; set; }

        /// <summary>
        /// 从业年限
        /// </summary>
        public string YearOfWorker { get; set; }

        /// <summary>
        /// 头像
        /// </summary>
        public string HeaderPic { get; set; }

        /// <summary>
        /// 身份证号
        /// </summary>
        public string IdCardNumber { get; set; }

        /// <summary>
        /// 身份证图片
        /// </summary>
        public WorkerPhotoInfo IdCardPictrue { get; set; }

        /// <summary>
        /// 生活图片
        /// </summary>
        public WorkerPhotoInfo LifePicture { get; set; }


        /// <summary>
        /// 服务内容 
        /// </summary>
        public NewServiceInfo ServiceInfo { get; set; }

    }
}
