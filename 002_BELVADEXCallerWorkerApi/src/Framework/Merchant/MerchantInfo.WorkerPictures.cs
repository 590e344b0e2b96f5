/*
 * Checks the picture counts on a worker registration form and passes uploaded picture content to
 * the upload resource, reporting the outcome through a Meta object. ValidatePicture returns a
 * filled Meta on failure and null on success, while UploadWorkerRegisterPic always writes a
 * success code into the caller's Meta.
 */
using System;
using System.Collections.Generic;
using WebApiCommon;
using DomainModel;
using DomainModel.Aggregate;
using DomainModel.Aggregate.AuditAggregate;
using DomainModel.Enum;
using DomainModel.Common;
using BELVADEX.Caller.WorkerApi.Models;
using BELVADEX.Caller.Framework.Utils;
using DomainModel.Service.Worker;
using System.Net.Http;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.WorkerApi.Infrastructure;
using BELVADEX.Caller.WorkerApi.Models.Common;
using BELVADEX.Caller.WorkerApi.Models.Merchants;

namespace BELVADEX.Caller.WorkerApi.Framework.Merchant
{
    public partial class MerchantInfo
    {
        private readonly TimeSpan expired = new TimeSpan(0, 0, 10);

        /// <summary>
        /// The checks stop at the first failure, and all three use the same error code, so only the
        /// message tells them apart.
        /// </summary>
        private Meta ValidatePicture(WorkerRegisterApplicationForms worker)
        {
            Meta meta = new Meta();
            if (worker.IdentityCardPicture.Count != 2)
            {
                meta.ErrorCode = ErrorCode.DataIdentityCradErro.GetHashCode().ToString();
                meta.ErrorMsg = "必须提供身份证扫描件，正反面各一张！";
                return meta;
            }
            if (worker.HeadPortrait == null)
            {
                meta.ErrorCode = ErrorCode.DataIdentityCradErro.GetHashCode().ToString();
                meta.ErrorMsg = "请选择头像图片！";
                return meta;
            }
            // Zero life pictures passes, while nine fails.
            if (worker.LifePictures.Count > 8)
            {
                meta.ErrorCode = ErrorCode.DataIdentityCradErro.GetHashCode().ToString();
                meta.ErrorMsg = "最多只能上传8张全身照！";
                return meta;
            }

            // A null result means every check passed.
            return null;
        }

        public Dictionary<string, List<string>> UploadWorkerRegisterPic(System.Collections.ObjectModel.Collection<HttpContent> files, ref Meta meta)
        {
            // Uploads under the worker user type with the "normal" argument and returns the
            // dictionary built by the upload resource.
            var validateResult = UploadResource.PostWorkerRegisterPic(files, BELVADEX.Caller.Framework.BasicEnum.UserTypeEnum.Worker, "normal");
            // The caller's Meta must be non-null, and it is set to OK whatever the upload
            // returned.
            meta.ErrorCode = ErrorCode.OK.GetHashCode().ToString();
            meta.ErrorMsg = ErrorCode.OK.GetDescriptionFromEnumValue();
            return validateResult;
        }
    }
}
