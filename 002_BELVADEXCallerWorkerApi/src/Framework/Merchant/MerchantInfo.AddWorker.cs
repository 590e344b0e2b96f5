/*
 * Lets a signed-in merchant submit a registration application for a new worker. Required fields
 * are checked in a fixed order, and the token is resolved to the merchant's user. A cache entry
 * keyed on that user and every field then turns away an identical request while the entry lives.
 * Inside one unit-of-work transaction it refuses existing workers and blocking applications. It
 * then builds the form from the merchant's own services and prices, the uploaded pictures, the
 * merchant's address and a matched agent, and submits it. Success commits and sends two SMS
 * messages, and every outcome is reported through meta.
 */
using DomainModel.Aggregate;
using DomainModel.Aggregate.AuditAggregate;
using DomainModel.Common;
using DomainModel.Enum;
using DomainModel.Repository;
using DomainModel.Repository.NewService;
using DomainModel.Service.AuditService;
using Newtonsoft.Json;
using Ninject;
using Ninject.Parameters;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using WebApiCommon;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework;
using BELVADEX.Caller.Framework.BasicEnum;
using BELVADEX.Caller.Framework.BD_API;
using BELVADEX.Caller.Framework.Utils;

namespace BELVADEX.Caller.WorkerApi.Framework.Merchant
{
    public partial class MerchantInfo
    {
        /// <summary>
        /// Returns nothing. Callers read meta.ErrorCode and meta.ErrorMsg, and success sets the
        /// success code. The files collection carries the worker pictures.
        /// </summary>
        public void MerchantAddWorker(dynamic acceptform, ref Meta meta, System.Collections.ObjectModel.Collection<HttpContent> files)
        {
            // The null-conditional ToString gives null for absent fields, which the checks below
            // treat the same as empty strings.
            string token = acceptform.Token?.ToString();
            string phoneNumber = acceptform.PhoneNumber?.ToString();
            string workerName = acceptform.WorkerName?.ToString();
            string serviceTypeIds = acceptform.ServiceTypeIds?.ToString();
            string yearOfWorker = acceptform.YearOfWorker?.ToString();
            string idCardNumber = acceptform.IdCardNumber?.ToString();
            // Only the first missing field is reported, because the else-if chain stops there.
            if (string.IsNullOrEmpty(token))
            {
                meta.ErrorCode = ((int)ErrorCode.tokenIsEmpty).ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.tokenIsEmpty);
            }
            else if (string.IsNullOrEmpty(phoneNumber))
            {
                meta.ErrorCode = ((int)ErrorCode.parmaterError).ToString();
                meta.ErrorMsg = string.Format("参数{0}为空", "phoneNumber");
            }
            else if (string.IsNullOrEmpty(workerName))
            {
                meta.ErrorCode = ((int)ErrorCode.parmaterError).ToString();
                meta.ErrorMsg = string.Format("参数{0}为空", "workerName");
            }
            else if (string.IsNullOrEmpty(serviceTypeIds))
            {
                meta.ErrorCode = ((int)ErrorCode.parmaterError).ToString();
                meta.ErrorMsg = string.Format("参数{0}为空", "serviceTypeIds");
            }
            else if (string.IsNullOrEmpty(yearOfWorker))
            {
                meta.ErrorCode = ((int)ErrorCode.parmaterError).ToString();
                meta.ErrorMsg = string.Format("参数{0}为空", "yearOfWorker");
            }
            else if (string.IsNullOrEmpty(idCardNumber))
            {
                meta.ErrorCode = ((int)ErrorCode.parmaterError).ToString();
                meta.ErrorMsg = string.Format("参数{0}为空", "idCardNumber");
            }
            else
            {
                // VerifyToken receives meta by reference. When it returns null, the token-empty
                // error is written over meta either way.
                var merchantToken = new Common.Helper().VerifyToken(token, ref meta);
                if (merchantToken == null)
                {
                    meta.ErrorCode = ((int)ErrorCode.tokenIsEmpty).ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.tokenIsEmpty);
                }
                else
                {
                    // The key combines the merchant's user id with every field, so only an exact
                    // resubmission by the same merchant collides.
                    string _cacheKey = string.Format(
                     CACHE_KEY_Merchant_Add_Worker,
                     merchantToken.UserId,
                     phoneNumber,
                     workerName,
                     serviceTypeIds,
                     yearOfWorker,
                     idCardNumber);
                    // The entry is written before any database check and is not removed on
                    // failure. An identical request is refused as a repeat until expired elapses,
                    // whatever the first attempt's outcome.
                    var value = CacheHelper.GetCache(_cacheKey);
                    if (value == null)
                    {
                        CacheHelper.SetCache(_cacheKey, acceptform, expired);
                    }
                    else
                    {
                        meta.ErrorCode = ((int)ErrorCode.repeatRequest).ToString();
                        meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.repeatRequest);
                        return;
                    }

                    // Every repository below is given this unit of work, so their reads and writes
                    // belong to the one transaction.
                    var unitOfWork = Ioc.Kernel.Get<IUnitOfWork>();
                    using (var scope = unitOfWork.BeginTransaction())
                    {
                        // The final true lets the unitOfWork argument also reach objects resolved
                        // as dependencies of the requested type.
                        ConstructorArgument arg = new ConstructorArgument("unitOfWork", unitOfWork, true);
                        var merchantRepository = Ioc.Kernel.Get<IMerchantRepository>(arg);
                        var servicePropertyRepository = Ioc.Kernel.Get<IServicePropertyRepository>(arg);
                        var userRepository = Ioc.Kernel.Get<IUserRepository>(arg);
                        var workerRegisterApplicationFormsRepository = Ioc.Kernel.Get<IWorkerRegisterApplicationFormsRepository>(arg);
                        try
                        {
                            // Only a worker-type account with this login blocks the request. The
                            // same phone under another user type does not.
                            var user = userRepository.First(x => x.UserType == UserType.Worker && x.LoginName == phoneNumber);
                            if (user != null)
                            {
                                scope.RollBack();
                                meta.ErrorCode = ((int)ErrorCode.workerIsExist).ToString();
                                meta.ErrorMsg = "工人已存在";
                                return;
                            }
                            // Matches an application with this phone from any merchant. AuditFlow
                            // is loaded so its template and logs can be read.
                            var auditAggregate = workerRegisterApplicationFormsRepository.First(a => a.PhoneNumber == phoneNumber, a => a.AuditFlow);
                            if (auditAggregate != null)
                            {
                                // Applications under other audit templates do not block. Statuses
                                // other than the three handled here do not block either.
                                if (auditAggregate.AuditFlow.AuditTemplate == AuditTemplateEnum.WorkerRegistAudit)
                                {
                                    if (auditAggregate.ApplicationFormsStatus == ApplicationFormsStatusEnum.AwaitingAudit || auditAggregate.ApplicationFormsStatus == ApplicationFormsStatusEnum.AuditAchieve)
                                    {
                                        meta.ErrorCode = ((int)ErrorCode.auditing).ToString();
                                        var date = DateTime.Now - auditAggregate.ApplicationFormsCreateDate;
                                        // The wait shown counts down from 7 days. Under one full
                                        // day gives 7, 3 elapsed days give 7-3=4, 6 days give 1,
                                        // and anything past 6 also gives 1.
                                        meta.ErrorMsg = "审核将会在" + (date.Days > 6 ? "1" : (date.Days < 1 ? "7" : (7 - date.Days).ToString())) + "个工作日内完成，请耐心等待！";
                                        return;
                                    }
                                    else if (auditAggregate.ApplicationFormsStatus == ApplicationFormsStatusEnum.Revoke)
                                    {
                                        meta.ErrorCode = ((int)ErrorCode.hadRecordAndRevoke).ToString();
                                        // Each failed log overwrites the message, so the advice of
                                        // the last failed log is kept. A null or empty result
                                        // falls back to the fixed text below.
                                        for (int i = 0; i < auditAggregate.AuditFlow.AuditLogs.Count; i++)
                                        {
                                            if (auditAggregate.AuditFlow.AuditLogs[i].IsPass == false)
                                            {
                                                meta.ErrorMsg = auditAggregate.AuditFlow.AuditLogs[i].AuditAdvice;
                                            }
                                        }
                                        meta.ErrorMsg = string.IsNullOrEmpty(meta.ErrorMsg) ? "该工人有审核记录，状态为已撤销" : meta.ErrorMsg;
                                        return;
                                    }
                                }
                            }
                            // Only the token's own non-deleted merchant is used. User, Services
                            // and Agent are loaded eagerly because the pricing and agent steps
                            // read them.
                            var merchant = merchantRepository.All.Include(x => x.User).Include(x => x.Services).Include(x => x.Agent).FirstOrDefault(x => !x.IsDelete && x.UserId == merchantToken.UserId);
                            if (merchant == null)
                            {
                                scope.RollBack();
                                meta.ErrorCode = ((int)ErrorCode.merchantNotExist).ToString();
                                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.merchantNotExist);
                                return;
                            }

                            WorkerRegisterApplicationForms form = new WorkerRegisterApplicationForms();
                            form.MerchantId = merchant.Id;
                            form.WorkerType = WorkerTypeEnum.zhaoSheng;
                            form.PhoneNumber = phoneNumber;
                            // The generated password is stored on the form and later sent to the
                            // worker's phone by SMS.
                            form.Password = Utility.GetRandNumber(6);
                            // A non-numeric years value throws here. The catch block then rolls
                            // back and reports a system error.
                            form.YearsOfWorking = Convert.ToInt32(yearOfWorker);
                            form.Name = workerName;
                            form.IdentityCard = idCardNumber;
                            form.RecommendCode = null;
                            // ServicePrice is assigned straight from the dynamic request without
                            // conversion.
                            form.ServicePrice = acceptform.ServicePrice;

                            // serviceTypeIds must be a JSON array of strings, for example
                            // ["12","15"]. Invalid JSON throws into the catch.
                            List<string> ServiceTypeIds = JsonConvert.DeserializeObject<List<string>>(serviceTypeIds);
                            List<WorkerRegisterApplicationFormsService> Services = new List<WorkerRegisterApplicationFormsService>();
                            foreach (var id in ServiceTypeIds)
                            {
                                // Each id is compared with a property's Id in string form. The
                                // property then yields a ServiceTypeId, which must match one of
                                // the merchant's non-deleted services.
                                var property = servicePropertyRepository.First(x => !x.IsDelete && x.Id.ToString() == id);
                                if (property != null)
                                {
                                    // The worker inherits the merchant's price, price type and
                                    // unit for that service. Ids with no property, or services the
                                    // merchant lacks, are skipped without error.
                                    var service = merchant.Services?.Where(x => !x.IsDelete)?.FirstOrDefault(o => o.ServiceTypeId == property.ServiceTypeId);
                                    if (service != null)
                                    {
                                        //工人服务类型对应商家获取到的类型价格
                                        WorkerRegisterApplicationFormsService workerService = new WorkerRegisterApplicationFormsService
                                        {
                                            ServiceTypeId = service.ServiceTypeId,
                                            UserType = UserType.Worker,
                                            Price = service.Price,
                                            PriceType = service.PriceType,
                                            Unit = service.Unit
                                        };
                                        Services.Add(workerService);
                                    }
                                }
                            }
                            form.Services = Services;

                            List<WorkerRegisterApplicationFormsPicture> headPortraitNew = new List<WorkerRegisterApplicationFormsPicture>();
                            List<WorkerRegisterApplicationFormsPicture> identityCardPictureListNew = new List<WorkerRegisterApplicationFormsPicture>();
                            List<WorkerRegisterApplicationFormsPicture> lifePicturesNew = new List<WorkerRegisterApplicationFormsPicture>();
                            // The keys Head, Card and Life are sorted into picture lists. Files
                            // under any other key are left off the form.
                            var dic = UploadWorkerRegisterPic(files, ref meta);
                            foreach (var item in dic)
                            {
                                item.Value.ForEach(n =>
                                {
                                    WorkerRegisterApplicationFormsPicture pic = new WorkerRegisterApplicationFormsPicture();
                                    pic.CreateDate = DateTime.Now;
                                    pic.Name = n;
                                    if (item.Key == "Head") //头像
                                    {
                                        headPortraitNew.Add(pic);
                                    }
                                    else if (item.Key == "Card") //身份证图片
                                    {
                                        identityCardPictureListNew.Add(pic);
                                    }
                                    else if (item.Key == "Life") //生活照等图片path
                                    {
                                        lifePicturesNew.Add(pic);
                                    }
                                });
                            }
                            // Only the first Head picture becomes the portrait. The rest are
                            // discarded.
                            form.HeadPortrait = headPortraitNew.Count > 0 ? headPortraitNew.First() : null;
                            form.IdentityCardPicture = identityCardPictureListNew;
                            form.LifePictures = lifePicturesNew;
                            // A non-null result replaces the caller's meta wholesale, and the
                            // transaction is rolled back.
                            var valid = ValidatePicture(form);
                            if (valid != null)
                            {
                                meta = valid;
                                scope.RollBack();
                                return;
                            }

                            WorkerAddress addressTemp = new WorkerAddress();
                            // A merchant with no address gets one with a fixed default code. A
                            // merchant whose code is 0 but has both coordinates gets its code from
                            // reverse geocoding. Both paths change the loaded merchant object, not
                            // only the form.
                            if (merchant.Address == null)
                            {
                                merchant.Address = new MerchantAddress()
                                {
                                    Code = 330102
                                };
                            }
                            else if (merchant.Address.Code == 0 && !string.IsNullOrEmpty(merchant.Address.Coordinates?.Longitude) && !string.IsNullOrEmpty(merchant.Address.Coordinates?.Latitude))
                            {
                                var convertResult = GeocodingAPI.ReGeocoding(merchant.Address.Coordinates.Longitude, merchant.Address.Coordinates.Latitude);
                                if (convertResult != null && !string.IsNullOrEmpty(convertResult.result?.addressComponent?.adcode))
                                {
                                    var code = convertResult.result.addressComponent.adcode;
                                    // int.Parse throws on a non-numeric adcode, which ends in the
                                    // catch block.
                                    merchant.Address.Code = int.Parse(code);
                                }
                            }
                            addressTemp.Street = merchant.Address?.Street;
                            addressTemp.HouseNumber = merchant.Address?.HouseNumber;
                            addressTemp.Coordinates = merchant.Address?.Coordinates;
                            // Code is read without ?. because the branch above guarantees Address
                            // is set.
                            addressTemp.Code = merchant.Address.Code;
                            form.Address = addressTemp;

                            var agent = merchant.Agent;
                            if (agent == null)
                            {
                                // Agent codes of up to 4 characters must be a prefix of the
                                // worker's code. Longer agent codes are compared on their first 4
                                // characters. For example, agent 3301 matches 330102 by prefix,
                                // and agent 330106 also matches 330102 because both begin with
                                // 3301.
                                agent = Ioc.Kernel.Get<IAgentRepository>().First(x => !x.IsDelete && x.IsEnable && (x.Address.Code.ToString().Length <= 4 ? addressTemp.Code.ToString().StartsWith(x.Address.Code.ToString()) : x.Address.Code.ToString().Substring(0, 4) == addressTemp.Code.ToString().Substring(0, 4)));
                                if (agent == null)
                                {
                                    // When no regional agent matches, a single agent found by a
                                    // fixed code is used. If that agent is missing as well, the
                                    // request fails.
                                    agent = Ioc.Kernel.Get<IAgentRepository>().First(x => !x.IsDelete && x.IsEnable && x.Code == "ZJSH");
                                    if (agent == null)
                                    {
                                        scope.RollBack();
                                        meta.ErrorCode = ((int)ErrorCode.agentNotExist).ToString();
                                        meta.ErrorMsg = "该区域不存在代理商";
                                        return;
                                    }
                                }
                            }
                            form.Agent = agent;
                            form.AgentId = agent.Id;
                            // The processor is resolved with the same argument, so Submit writes
                            // through this transaction.
                            var result = Ioc.Kernel.Get<WorkerRegisterApplicationFormsProcessor>(arg).Submit(form);
                            if (result.IsSuccess)
                            {
                                // Commit comes before both messages, so SMS is only sent for a
                                // stored application.
                                scope.Commit();

                                // The first message fills a stored template with the
                                // WorkerRegisterAuditDays setting. The second carries the
                                // generated password.
                                SMS.Instance.SendSMS(phoneNumber, string.Format(MessageHelper.GetMessageContent("workerRegSucceed", "content"), ConfigurationManager.AppSettings["WorkerRegisterAuditDays"]), false);
                                SMS.Instance.SendSMS(phoneNumber, string.Format("您的初始登录密码为：{0}，请登录后及时修改。", form.Password), false);

                                meta.ErrorCode = ((int)ErrorCode.success).ToString();
                                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.success);
                            }
                            else
                            {
                                // GetHashCode on an enum returns its underlying integer, which
                                // becomes the code string.
                                meta.ErrorCode = result.ErrorCode.GetHashCode().ToString();
                                meta.ErrorMsg = result.Message;
                                scope.RollBack();
                            }
                        }
                        catch (Exception e)
                        {
                            // Any exception rolls back, is logged with its stack, and is reported
                            // as a generic system error.
                            scope.RollBack();
                            LoggerHelper.Error(e.Message, e);
                            meta.ErrorCode = ((int)ErrorCode.systemError).ToString();
                            meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.systemError);
                        }
                    }
                }
            }
        }

    }
}
