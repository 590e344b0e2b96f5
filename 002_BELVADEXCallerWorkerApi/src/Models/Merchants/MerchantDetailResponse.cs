/*
 * Builds a flat, string-based view of one merchant for an API response. The MerchantDetail
 * constructor copies fields from a Merchant aggregate, turning counts and flags into strings and
 * prefixing every picture name with the 1x1 thumbnail path. It also looks up evaluations and tags
 * through repositories resolved from Ioc.Kernel, so the kernel must be configured before any
 * instance is built. MerchantDetailResponse wraps one MerchantDetail under Info, and TagInfo
 * carries a single approved tag.
 */
using DomainModel.Aggregate;
using DomainModel.Enum;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using WebApiCommon;
using Queries;
using DomainModel.Repository;
using Ninject;
using DomainModel.Aggregate.EvaluationAggregate;
using BELVADEX.Caller.DI;

namespace BELVADEX.Caller.WorkerApi.Models.Merchants
{
    /// <summary>
    /// 商户详细数据
    /// </summary>
    public class MerchantDetailResponse
    {
        public MerchantDetail Info { get; set; }
    }

    /// <summary>
    /// Merchant详细数据
    /// </summary>
    public class MerchantDetail
    {
        /// <summary>
        /// When the merchant has a User, this constructor runs two repository queries: an
        /// evaluation count and a tag lookup. Without a User, both are skipped.
        /// </summary>
        public MerchantDetail(Merchant merchantInfo)
        {
            // A null merchant leaves every property null, including Tags, the picture lists and
            // ServiceInfo, so consumers must allow for null lists.
            if (merchantInfo == null)
                return;
            // If Address is null, both operands are null, and C# string concatenation then yields
            // "" rather than null. There is no separator, so Street "Main St" and HouseNumber "12"
            // give "Main St12".
            Address = merchantInfo.Address?.Street + merchantInfo.Address?.HouseNumber;
            Id = merchantInfo.Id.ToString();
            Name = merchantInfo.Name;
            OrderCount = merchantInfo.OrderCount.ToString();
            PhoneCount = merchantInfo.CallCount.ToString();
            // PhoneNumber is null when the merchant has no User.
            PhoneNumber = merchantInfo.User?.LoginName.ToString();
            // Counts evaluations that are not deleted, whose owner type is 商户 and whose owner id
            // is this merchant's user id. With no User, the value is the literal "0" and no query
            // runs.
            EvaluationCount = merchantInfo.User == null ? "0" :
                Ioc.Kernel.Get<IEvaluationRepository>()
                    .Count(x => !x.IsDelete &&
                                x.OwnerType == DomainModel.Enum.EvaluationOwnerTypeEnum.商户 &&
                                x.OwnerId == merchantInfo.User.UserId).ToString();
            // The header photo is the first facade picture in enumeration order, with the
            // thumbnail prefix. If there are no facade pictures, it is null.
            HeaderPhoto = merchantInfo.FacadePictures != null && merchantInfo.FacadePictures.Any()
                ? PicturePath.HeadThumbnailPicturePath1x1 +
                  merchantInfo.FacadePictures.First().Name
                : null;
            // Each picture list keeps the source order and turns every name into the 1x1 thumbnail
            // path plus the name.
            FacadePictures = new List<string>();
            foreach (var item in merchantInfo.FacadePictures)
            {
                FacadePictures.Add(PicturePath.HeadThumbnailPicturePath1x1 + item.Name);
            }

            InternalPictures = new List<string>();
            foreach (var item in merchantInfo.InternalPictures)
            {
                InternalPictures.Add(PicturePath.HeadThumbnailPicturePath1x1 + item.Name);
            }
            LicensePictures = new List<string>();
            foreach (var item in merchantInfo.BusinessLicensePictures)
            {
                LicensePictures.Add(PicturePath.HeadThumbnailPicturePath1x1 + item.Name);
            }
            ServicePictures = new List<string>();
            foreach (var item in merchantInfo.ServicePictures)
            {
                ServicePictures.Add(PicturePath.HeadThumbnailPicturePath1x1 + item.Name);
            }
            // The invoice flag is sent as "1" for true and "0" for false, not as a boolean.
            IsProvideInvoice = merchantInfo.IsProvideInvoice ? "1" : "0";
            ContactPhone = merchantInfo.PhoneNumber;
            ServiceDistance = merchantInfo.ServiceDistance;
            Tags = new List<TagInfo>();
            // Only tags that are not deleted, have status 审核通过 and are owned by this user as
            // UserType.Merchant are included. With no User, tags is null and Tags stays an empty
            // list.
            var tags = merchantInfo.User == null ? null :
                Ioc.Kernel.Get<ITagRepository>().Find(x => !x.IsDelete && x.ApplicationFormsStatus == ApplicationFormsStatusEnum.审核通过 && x.OwnerId == merchantInfo.User.UserId && x.OwnerType == UserType.Merchant);
            if (tags != null)
            {
                foreach (var item in tags)
                {
                    Tags.Add(new TagInfo() { Id = item.Id.ToString(), Name = item.TagName, Remark = item.Remark });
                }
            }

            // If Services is null, serviceList is null and is still passed to NewServiceInfo.
            // Otherwise it holds the ServiceTypeId of each service that is not deleted.
            var serviceList = merchantInfo.Services?.Where(x => x.IsDelete == false).Select(x => x.ServiceTypeId).ToList();
              
            ServiceInfo = new NewServiceInfo(serviceList);
        }
        /// <summary>
        /// 商户ID
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 商户名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 累计接单次数
        /// </summary>
        public string OrderCount { get; set; }
        /// <summary>
        /// 电话呼叫量
        /// </summary>
        public string PhoneCount { get; set; }
        /// <summary>
        /// 累计评价
        /// </summary>
        public string EvaluationCount { get; set; }
        /// <summary>
        /// 商户头像
        /// </summary>
        public string HeaderPhoto { get; set; }
        /// <summary>
        /// 注册手机
        /// </summary>
        public string PhoneNumber { get; set; }
        /// <summary>
        /// 标签列表
        /// </summary>
        public List<TagInfo> Tags { get; set; }
        /// <summary>
        /// 联系方式
        /// </summary>
		public string ContactPhone { get; set; }
        /// <summary>
        /// 详细地址
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// 服务距离
        /// </summary>
        public string ServiceDistance { get; set; }
        /// <summary>
        /// 营业执照照片列表
        /// </summary>
		public List<string> LicensePictures { get; set; }
        /// <summary>
        /// 店铺门面照片列表
        /// </summary>
		public List<string> FacadePictures { get; set; }
        /// <summary>
        /// 店铺内景照片列表
        /// </summary>
		public List<string> InternalPictures { get; set; }
        /// <summary>
        /// 服务项目照片列表
        /// </summary>
		public List<string>  ServicePictures { get; set; }
        /// <summary>
        /// 是否提供发票
        /// </summary>
        public string IsProvideInvoice { get; set; }
        /// <summary>
        /// 服务类型信息
        /// </summary>
        public NewServiceInfo ServiceInfo { get; set; }

    }
    /// <summary>
    /// Tag详细数据
    /// </summary>
    public class TagInfo
    {
        /// <summary>
        /// Id is the tag id turned into a string.
        /// </summary>
        public string Id { get; set; }
        public string Name { get; set; }
        public string Remark { get; set; }
    }
}
