/*
 * Describes registration applications: extra fields on the worker application and the whole
 * merchant application, each with offered services, uploaded pictures and an address. Worker and
 * merchant applications use parallel service and picture types with the same fields, kept as
 * separate classes. Picture types hold only a name and creation date. A merchant application links
 * optionally to an agent and an audit flow, and carries its own status and soft-delete flag.
 */
using System;
using System.Collections.Generic;
using BELVADEX.Caller.Framework.BasicModels;
using DomainModel.Aggregate.AuditAggregate;
using DomainModel.Enum;

namespace DomainModel.Aggregate
{
    public partial class WorkerRegisterApplicationForms
    {
        /// <summary>添加工人的商户</summary>
        public int? MerchantId { get; set; }

        public WorkerTypeEnum WorkerType { get; set; }

        public int YearsOfWorking { get; set; }

        /// <summary>
        /// This is free text, separate from the decimal Price on each service entry.
        /// </summary>
        public string ServicePrice { get; set; }

        /// <summary>
        /// The lists start empty, so services and pictures can be added to a new application
        /// without null checks.
        /// </summary>
        public List<WorkerRegisterApplicationFormsService> Services { get; set; } = new List<WorkerRegisterApplicationFormsService>();

        /// <summary>
        /// The head portrait is a single picture that may be null, unlike the lists beside it.
        /// </summary>
        public WorkerRegisterApplicationFormsPicture HeadPortrait { get; set; }

        public List<WorkerRegisterApplicationFormsPicture> IdentityCardPicture { get; set; } = new List<WorkerRegisterApplicationFormsPicture>();

        public List<WorkerRegisterApplicationFormsPicture> LifePictures { get; set; } = new List<WorkerRegisterApplicationFormsPicture>();

        public WorkerAddress Address { get; set; }
    }

    /// <summary>
    /// 工人注册申请的服务
    /// </summary>
    public class WorkerRegisterApplicationFormsService
    {
        public int Id { get; set; }

        public int ServiceTypeId { get; set; }

        public UserType UserType { get; set; }

        public decimal Price { get; set; }

        public ServicePriceTypeEnum? PriceType { get; set; }

        /// <summary>
        /// Unit is an int here, while ServiceConfiguration keeps its PriceUnit as a string.
        /// </summary>
        public int Unit { get; set; }
    }

    /// <summary>
    /// 工人注册申请的图片
    /// </summary>
    public class WorkerRegisterApplicationFormsPicture
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public DateTime CreateDate { get; set; }
    }

    /// <summary>
    /// 工人地址
    /// </summary>
    public class WorkerAddress
    {
        public string Street { get; set; }

        public string HouseNumber { get; set; }

        public Coordinates Coordinates { get; set; }

        public int Code { get; set; }
    }

    /// <summary>
    /// 商户注册申请
    /// </summary>
    public class MerchantRegisterApplicationForms
    {
        public int Id { get; set; }

        public string PhoneNumber { get; set; }

        public string Password { get; set; }

        public string Name { get; set; }

        /// <summary>邀请码</summary>
        public string RecommendCode { get; set; }

        /// <summary>
        /// Four separate lists keep the facade, license, interior and service photos apart, all
        /// using one picture type.
        /// </summary>
        public List<MerchantRegisterApplicationFormsPicture> FacadePictures { get; set; } = new List<MerchantRegisterApplicationFormsPicture>();

        public List<MerchantRegisterApplicationFormsPicture> BusinessLicensePictures { get; set; } = new List<MerchantRegisterApplicationFormsPicture>();

        public List<MerchantRegisterApplicationFormsPicture> InternalPictures { get; set; } = new List<MerchantRegisterApplicationFormsPicture>();

        public List<MerchantRegisterApplicationFormsPicture> ServicePictures { get; set; } = new List<MerchantRegisterApplicationFormsPicture>();

        public List<MerchantRegisterApplicationFormsService> Services { get; set; } = new List<MerchantRegisterApplicationFormsService>();

        public MerchantAddress Address { get; set; }

        public int? AgentId { get; set; }

        public Agent Agent { get; set; }

        /// <summary>
        /// Both the id and the navigation are nullable, so an application can exist before an audit
        /// flow is attached.
        /// </summary>
        public int? AuditFlowId { get; set; }

        public AuditFlow AuditFlow { get; set; }

        public ApplicationFormsStatusEnum ApplicationFormsStatus { get; set; }

        public DateTime ApplicationFormsCreateDate { get; set; }

        /// <summary>
        /// This is a soft-delete flag of the same kind as IsDelete on refund forms, which CanRefund
        /// filters out with !IsDelete.
        /// </summary>
        public bool IsDelete { get; set; }
    }

    /// <summary>
    /// 商户注册申请的服务
    /// </summary>
    public class MerchantRegisterApplicationFormsService
    {
        public int Id { get; set; }

        public int ServiceTypeId { get; set; }

        public UserType UserType { get; set; }

        public decimal Price { get; set; }

        public ServicePriceTypeEnum? PriceType { get; set; }

        public int Unit { get; set; }
    }

    /// <summary>
    /// 商户注册申请的图片
    /// </summary>
    public class MerchantRegisterApplicationFormsPicture
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public DateTime CreateDate { get; set; }
    }
}
