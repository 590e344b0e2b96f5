/*
 * Handles a merchant's self-registration request. It first checks the phone number and password,
 * and confirms that no merchant already uses that login. It then opens one transaction on a unit
 * of work and passes that unit of work to every repository and processor that writes. Inside the
 * transaction it checks any invitation code, sorts uploaded pictures by category, turns the posted
 * service lists into application entries (creating custom service types along the way),
 * reverse-geocodes the coordinates into an area code and picks an agent for that area. The
 * application is then submitted: success commits and sends an SMS, failure rolls back, and every
 * result reaches the caller only through the meta passed by reference.
 */
using DomainModel.Aggregate;
using DomainModel.Aggregate.AuditAggregate;
using DomainModel.Common;
using DomainModel.Contract;
using DomainModel.Enum;
using DomainModel.Repository;
using DomainModel.Service.AuditService;
using Newtonsoft.Json;
using Ninject;
using Ninject.Parameters;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.BasicEnum;
using BELVADEX.Caller.Framework.BasicModels;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.WorkerApi.Models.Merchants;

namespace BELVADEX.Caller.WorkerApi.Framework.Merchant
{
    /// <summary>
    /// 商户账户相关操作
    /// </summary>
    public partial class MerchantInfo
    {
        /// <summary>
        /// 商户注册接口
        /// </summary>
        public void Register(
            dynamic acceptform,
            ref WebApiCommon.Meta meta,
            Collection<HttpContent> files
            )
        {
            #region 数据校验
            //登录号码为空，返回错误提示
            string phone = acceptform.PhoneNumber?.ToString().Trim();
            if (string.IsNullOrWhiteSpace(phone))
            {
                // GetHashCode on an int-backed enum returns its numeric value, so the error code
                // is the enum's number as a string, the same as the int casts further down.
                meta.ErrorCode = ErrorCode.MERCHANT_LOGINNAME_EMPTY.GetHashCode().ToString();
                meta.ErrorMsg = "手机号不能为空，请输入手机号！";
                return;
            }
            //验证第一位为1，第二位为3,4,5,7或8，第三位到第十一位为0到9的数字
            Regex regex = new Regex(@"^1[34578][0-9]{9}$");
            if (!regex.IsMatch(phone))
            {
                // Malformed numbers reuse the empty-login error code, so callers can tell this
                // case apart only by the message. For example, 12012345678 fails at its second
                // digit and 13812345678 passes.
                meta.ErrorCode = ErrorCode.MERCHANT_LOGINNAME_EMPTY.GetHashCode().ToString();
                meta.ErrorMsg = "请输入正确的手机号码！";
                return;
            }
            //校验登录密码格式
            if (!new Helper().CheckPasswordPattern(acceptform.Password.ToString(), ref meta))
            {
                // No error is set here; whatever the helper left in meta is what the caller gets.
                return;
            }
            // The duplicate check only looks at merchant accounts, so a phone already used by
            // another user type can still register as a merchant.
            IUser loginUser = Ioc.Kernel.Get<IUserRepository>().First(
                x => x.LoginName == phone && x.UserType == UserType.Merchant
                );
            if (loginUser != null)
            {
                meta.ErrorCode = ErrorCode.MERCHANT_DUPLICATED_REGISTER.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.MERCHANT_DUPLICATED_REGISTER);
                return;
            }
            #endregion
            var unitOfWork = Ioc.Kernel.Get<IUnitOfWork>();
            // Every return inside this block skips Commit, so only a successful submission reaches
            // the commit below.
            using (ITransaction tran = unitOfWork.BeginTransaction())
            {
                // Repositories and the processor resolved with this argument share the
                // transaction's unit of work; the lookups resolved without it are created without
                // this argument.
                var param = new ConstructorArgument("unitOfWork", unitOfWork, true);
                //校验邀请码
                if (!string.IsNullOrWhiteSpace(acceptform.RecommendCode?.ToString()))
                {
                    string code = acceptform.RecommendCode.ToString();
                    // The code is matched case-insensitively against non-deleted users of any
                    // type. It is only checked here and stored as given, and the matched user is
                    // not used further.
                    IUser master = Ioc.Kernel.Get<IUserRepository>().First(x => 
                        !x.IsDelete && x.RecommendationCode.Equals(code, StringComparison.OrdinalIgnoreCase));
                    if (master == null)
                    {
                        meta.ErrorCode = ErrorCode.INVALID_RECOMMEND_CODE.GetHashCode().ToString();
                        meta.ErrorMsg = "无效的邀请码";
                        return;
                    }
                }
                MerchantRegisterApplicationForms myForms = 
                    new MerchantRegisterApplicationForms();
                myForms.PhoneNumber = acceptform.PhoneNumber;
                myForms.Password = acceptform.Password;
                myForms.Name = acceptform.Name?.ToString();
                myForms.RecommendCode = acceptform.RecommendCode?.ToString();
                #region 附件上传
                List<MerchantRegisterApplicationFormsPicture> facadePictures = 
                    new List<MerchantRegisterApplicationFormsPicture>();
                List<MerchantRegisterApplicationFormsPicture> businessLicensePictures = 
                    new List<MerchantRegisterApplicationFormsPicture>();
                List<MerchantRegisterApplicationFormsPicture> internalPictures = 
                    new List<MerchantRegisterApplicationFormsPicture>();
                List<MerchantRegisterApplicationFormsPicture> merchantCustomPictures = 
                    new List<MerchantRegisterApplicationFormsPicture>();

                // Keys are picture categories mapped to stored names; any key other than the four
                // checked below is ignored.
                IDictionary<string, List<string>> photoMap = UploadMerchantRegisterPic(files, ref meta);
                foreach (var item in photoMap)
                {
                    // This picture object is never stored; it only supplies one timestamp shared
                    // by every picture in its category.
                    MerchantRegisterApplicationFormsPicture myPicture = new MerchantRegisterApplicationFormsPicture();
                    myPicture.CreateDate = DateTime.Now;
                    if (item.Key == "Facade")
                    {
                        item.Value.ForEach(n => { facadePictures.Add(new MerchantRegisterApplicationFormsPicture { Name = n, CreateDate = myPicture.CreateDate }); });
                    }
                    if (item.Key == "License")
                    {
                        item.Value.ForEach(n => { businessLicensePictures.Add(new MerchantRegisterApplicationFormsPicture { Name = n, CreateDate = myPicture.CreateDate }); });
                    }
                    if (item.Key == "Internal")
                    {
                        item.Value.ForEach(n => { internalPictures.Add(new MerchantRegisterApplicationFormsPicture { Name = n, CreateDate = myPicture.CreateDate }); });
                    }
                    if (item.Key == "MerchantCustom")
                    {
                        // MerchantCustom pictures become the form's service pictures and also
                        // supply the icons of any custom service types created below.
                        item.Value.ForEach(n => { merchantCustomPictures.Add(new MerchantRegisterApplicationFormsPicture { Name = n, CreateDate = myPicture.CreateDate }); });
                    }
                }
                myForms.FacadePictures = facadePictures;
                myForms.BusinessLicensePictures = businessLicensePictures;
                myForms.InternalPictures = internalPictures;
                myForms.ServicePictures = merchantCustomPictures;

                //上传文件必填验证
                WebApiCommon.Meta validateResult = ValidatePicture(myForms);
                // A non-null result replaces the caller's meta wholesale and ends the request.
                if (validateResult != null)
                {
                    meta = validateResult;
                    return;
                }
                #endregion


                #region 业务
                // Unlike the custom list, ServiceTypeList is read without a null check. Ids that
                // match no existing service type are skipped without an error.
                List<MerchantServiceResponse> merchantServiceList =
                    JsonConvert.DeserializeObject<List<MerchantServiceResponse>>(
                        acceptform.ServiceTypeList.ToString()
                        );
                List<MerchantRegisterApplicationFormsService> requestService = new List<MerchantRegisterApplicationFormsService>();
                foreach (var item in merchantServiceList)
                {
                    IServiceType myService = Ioc.Kernel.Get<IServiceTypeRepository>().First(o =>
                        o.Id == item.ServiceTypeId
                        );
                    if (myService != null)
                    {
                        // An empty price becomes 0; any other value goes through
                        // Convert.ToDecimal, so "12.5" gives 12.5m.
                        MerchantRegisterApplicationFormsService myServiceApp = new MerchantRegisterApplicationFormsService()
                        {
                            ServiceTypeId = myService.Id,
                            UserType = UserType.Merchant,
                            Price = string.IsNullOrEmpty(item.Price) ? 0m : Convert.ToDecimal(item.Price),
                            PriceType = item.PriceType,
                            Unit = item.Unit
                        };
                        requestService.Add(myServiceApp);
                    }
                }
                //商户自定义服务
                string customServiceJson = acceptform.ServiceTypeCustomList?.ToString();
                // The custom list is optional. Each entry creates a new service type under an
                // existing parent, then gets an application entry pointing at it.
                if (!string.IsNullOrEmpty(customServiceJson))
                {
                    List<MerchantCustomServiceResponse> merchanCustomList =
                        JsonConvert.DeserializeObject<List<MerchantCustomServiceResponse>>(
                        customServiceJson
                        );
                    foreach (var item in merchanCustomList)
                    {
                        IServiceType parent = Ioc.Kernel.Get<IServiceTypeRepository>().First(o => o.Id == item.ParentId);
                        // A custom entry whose parent id is unknown is skipped without any error.
                        if (parent == null)
                            continue;
                        //沿用父节点的服务配置，并按自定义服务更新价格类型
                        List<ServiceConfiguration> configs = Ioc.Kernel.Get<IServiceConfigurationRepository>()
                            .Find(x => x.ServiceTypeId == parent.Id).Select(x => new ServiceConfiguration { PriceUnit = x.PriceUnit, FreezingPeriodDays = x.FreezingPeriodDays }).ToList();
                        // Copies of the parent's configurations get the custom price type; the
                        // parent's own entities stay as they are.
                        configs.ForEach(x => x.PriceType = (int)item.PriceType);
                        // Both icons take the first MerchantCustom picture, or stay null when none
                        // was uploaded.
                        ServiceType myService = new ServiceType()
                        {
                            ParentId = item.ParentId,
                            AcceptOrder = true,
                            Icon1 = merchantCustomPictures.FirstOrDefault()?.Name,
                            Icon2 = merchantCustomPictures.FirstOrDefault()?.Name,
                            IsMerchantCustom = true,
                            Name = item.Name,
                            Parent = parent,
                            ServiceConfigurations = configs
                        };
                        // Saved through the shared unit of work, so the new type belongs to the
                        // same transaction. The description and application entry below read its
                        // Id from this object after the save.
                        Ioc.Kernel.Get<IServiceTypeRepository>(param).Save(myService);
                        //有说明时添加说明表
                        if (!string.IsNullOrEmpty(item.Discription))
                        {
                            // The description is keyed to the new type's Id as a string, with
                            // Value and Note both set to the entered text.
                            NewDescriptionDictionariesItem descriptionModel = new NewDescriptionDictionariesItem()
                            {
                                Key = "Code002",
                                Value = item.Discription,
                                Note = item.Discription,
                                ServiceTypeId = myService.Id.ToString(),
                                PastTime = DateTime.Now.AddYears(66)
                            };
                            Ioc.Kernel.Get<INewDescriptionDictionariesItemRepository>(param).Add(descriptionModel);
                        }

                        // Same price rule as for standard services: empty becomes 0, otherwise the
                        // value is converted to decimal.
                        MerchantRegisterApplicationFormsService myServiceApp = new MerchantRegisterApplicationFormsService()
                        {
                            ServiceTypeId = myService.Id,
                            UserType = UserType.Merchant,
                            Price = string.IsNullOrEmpty(item.Price) ? 0m : Convert.ToDecimal(item.Price),
                            PriceType = item.PriceType,
                            Unit = item.Unit
                        };
                        requestService.Add(myServiceApp);
                    }
                }
                // Standard and custom entries end up in one list, standard ones first.
                myForms.Services = requestService;
                #endregion

                #region 外围地址信息
                MerchantAddress merchantAddress = new MerchantAddress();
                merchantAddress.Street = acceptform.Address_Street?.ToString();
                merchantAddress.HouseNumber = acceptform.Address_HouseNumber?.ToString();
                Coordinates coordinates = new Coordinates();
                coordinates.Longitude = acceptform.Longitude?.ToString();
                coordinates.Latitude = acceptform.Latitude?.ToString();
                merchantAddress.Coordinates = coordinates;
                //获取省市区
                BELVADEX.Caller.Framework.BD_API.addressComponent addressComponent =
                    BELVADEX.Caller.Framework.BD_API.GeocodingAPI.ReGeocoding(coordinates.Longitude,
                        coordinates.Latitude)?.result?.addressComponent;
                // When reverse geocoding returns nothing, no agent can be matched and the request
                // ends.
                if (addressComponent != null)
                {
                    // The adcode is parsed to an int and becomes the key for the agent search
                    // below.
                    merchantAddress.Code = Convert.ToInt32(addressComponent.adcode);
                }
                else
                {
                    // Both no-agent outcomes, here and after the agent search, use this same
                    // numeric code and message.
                    meta.ErrorCode = ((ErrorCode)2018).GetHashCode().ToString();
                    meta.ErrorMsg = "该区域不存在代理商";
                    return;
                }
                myForms.Address = merchantAddress;
                #endregion

                #region 指定代理商账号
                // First pass: find an agent whose area code, as text, contains the merchant's
                // code. For merchant 110105, an agent coded 110105 matches.
                Agent agent = Ioc.Kernel.Get<IAgentRepository>().First(x => 
                x.Address.Code.ToString().Contains(merchantAddress.Code.ToString()));
                //如果街道区域匹配不到为空 再次判定为省市匹配
                if (agent == null)
                {
                    // Second pass, reversed: find an agent whose code is a prefix of the
                    // merchant's. For merchant 110105, an agent coded 110 matches because "110105"
                    // starts with "110".
                    agent = Ioc.Kernel.Get<IAgentRepository>().First(x => 
                    merchantAddress.Code.ToString().StartsWith(x.Address.Code.ToString()));
                    //最终未匹配到没有指定代理商
                    if (agent == null)
                    {
                        meta.ErrorCode = ((ErrorCode)2018).GetHashCode().ToString();
                        meta.ErrorMsg = "该区域不存在代理商";
                        return;
                    }
                }
                // Both the agent object and its Id are set on the form.
                myForms.Agent = agent;
                myForms.AgentId = agent.Id;
                #endregion

                //提交审核
                ActionResult result = Ioc.Kernel.Get<MerchantRegisterApplicationFormsProcessor>(param).Submit(myForms);
                if (result.IsSuccess)
                {
                    // Commit comes before the SMS, so the registration is already committed when
                    // the message is sent.
                    tran.Commit();
                    #region 发短信
                    // The audit day count is read from the MerchantRegisterAuditDays app setting
                    // on each call. If the setting is missing, string.Format leaves that slot
                    // empty in the message.
                    BELVADEX.Caller.Framework.Utils.SMS.Instance.SendSMS(phone,
                        string.Format("您的注册资料已提交，感谢您的注册！商户账号需要{0}个工作日左右完成审核，我们将尽快已短信方式告知你审核结果",
                            System.Configuration.ConfigurationManager.AppSettings["MerchantRegisterAuditDays"]),
                        false);
                    #endregion
                    // Success is reported with the enum's int value, the same number the
                    // GetHashCode form gives.
                    meta.ErrorCode = ((int)ErrorCode.SUCCESS).ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.SUCCESS);
                }
                else
                {
                    // The processor's error code and message are returned unchanged, and the
                    // transaction is rolled back.
                    meta.ErrorCode = result.ErrorCode.GetHashCode().ToString();
                    meta.ErrorMsg = result.Message;
                    tran.RollBack();
                }
            }
        }
    }
}
