/*
 * Handles a worker's identity certification, self-registration and wallet: certification
 * applications with ID photos, invitation and registration, settlement records, withdrawal
 * accounts and withdrawals. Most public methods first resolve the worker through GetWorker, return
 * null or false at once when that fails, and report their outcome through meta. CertificationApply
 * and Register share ReadCertification, FindCertificationFile and SaveCertificationImages, so
 * their data and photos are checked before any photo is saved. The three settlement listings share
 * FillSettlements, and two of them add a sum and a balance through FillSettlementSummary. A
 * withdrawal passes a cache check, then a Redis-guarded call to WithdrawApplyWithRedisLock, which
 * writes every record in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using DomainModel.Aggregate;
using DomainModel.Aggregate.AuditAggregate;
using DomainModel.Enum;
using DomainModel.Repository;
using Newtonsoft.Json.Linq;
using Ninject;
using Ninject.Parameters;
using WebApiCommon;
using WebApiCommon.MethodExtension;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.Cache;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Common.Enum;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.WorkerApi.Infrastructure;
using BELVADEX.Caller.WorkerApi.Models.Client;
using BELVADEX.Caller.WorkerApi.Models.LockedFunArgs;
using BELVADEX.Caller.WorkerApi.Models.Worker;

namespace BELVADEX.Caller.WorkerApi.Framework.Worker
{
    /// <summary>
    /// 工人专区：认证、注册、钱包
    /// </summary>
    public partial class WorkerInfo
    {
        /// <summary>
        /// Key shared by the cache entry and the Redis lock in WithdrawApply, filled with the user
        /// id and the amount: user 42 asking for 100 gives "CACHE_KEY_WORKER_WITHDRAW.42.100", so
        /// the same worker asking for a different amount gets a different key.
        /// </summary>
        private const string CACHE_KEY_WORKER_WITHDRAW = "CACHE_KEY_WORKER_WITHDRAW.{0}.{1}";

        /// <summary>提现缓存和锁的时长：同一师傅同一金额 10 秒内只受理一次</summary>
        private static readonly TimeSpan WithdrawLockTime = new TimeSpan(0, 0, 10);

        /// <summary>身份证照片在上传中的名称，依次为正面、反面</summary>
        private static readonly string[] CertificationFileNames = { "IDFrontImg", "IDMaskImage" };

        #region 认证

        /// <summary>
        /// 获取已经认证或认证中的认证信息
        /// </summary>
        public WorkerSystemCertificationResponse GetCertificationInfo(dynamic acceptform, ref Meta meta)
        {
            DomainModel.Aggregate.Worker worker = GetWorker(acceptform, ref meta);
            // A null worker returns null without meta being set here; most public methods below
            // open the same way.
            if (worker == null)
            {
                return null;
            }
            // Takes the newest undeleted application that is either under review or approved;
            // refused applications are left to GetUnCertificationInfo.
            WorkerCertification found = LatestCertification(worker.Id, ApplicationFormsStatusEnum.Applying, ApplicationFormsStatusEnum.Success);
            if (found == null)
            {
                SetMeta(ref meta, ErrorCode.NoRecord, "暂无认证信息");
                return null;
            }
            // Conditions are split on both the ASCII and the full-width comma with empty parts
            // dropped, so "A,B，,C" gives A, B, C and a null value an empty list; picture URLs come
            // back as "" when there is no file name.
            var result = new WorkerSystemCertificationResponse
            {
                AdditionalConditionList = (found.AdditionalConditions ?? "").Split(new[] { ',', '，' }, StringSplitOptions.RemoveEmptyEntries).ToList(),
                GroupName = found.GroupName,
                IDFrontImg = OtherPictureUrl(found.IDFrontImg),
                IDMaskImage = OtherPictureUrl(found.IDMaskImage),
                IDNumber = found.IdNumber,
                IsEntrust = found.IsEntrust ? "1" : "0",
                Leader = found.Leader ? "1" : "0",
                Realname = found.RealName,
                ScreenType = found.ScreenType,
                SubmitDate = Utility.ConvertDateTime(found.SubmitDate),
                WorkerImgUrl = HeadPictureUrl(worker),
                WorkerSystemType = found.WorkerSystemTypeId?.ToString(),
                WorkerSystemTypeList = WorkerSystemTypeList()
            };
            SetMeta(ref meta, ErrorCode.Success);
            return result;
        }

        /// <summary>
        /// 获取还未认证的认证信息：上次未通过的申请（没有时只有姓名），以及工种类型列表
        /// </summary>
        public WorkerSystemUnCertificationResponse GetUnCertificationInfo(dynamic acceptform, ref Meta meta)
        {
            DomainModel.Aggregate.Worker worker = GetWorker(acceptform, ref meta);
            if (worker == null)
            {
                return null;
            }
            // Only the newest refused application prefills the form; with none, every field taken
            // from it is null and RealName falls back to the worker's own name.
            WorkerCertification refused = LatestCertification(worker.Id, ApplicationFormsStatusEnum.Refused);
            // The stored file names are returned next to their URLs so the client can send them
            // back as IDFrontImg and IDMaskImage, which ReadCertification accepts in place of a
            // fresh upload.
            var result = new WorkerSystemUnCertificationResponse
            {
                WorkerSystemType = refused?.WorkerSystemTypeId?.ToString(),
                RealName = refused?.RealName ?? worker.Name,
                IdNumber = refused?.IdNumber,
                IDFrontImg = refused?.IDFrontImg,
                IDMaskImage = refused?.IDMaskImage,
                WorkerImgUrl = HeadPictureUrl(worker),
                IDFrontImgUrl = OtherPictureUrl(refused?.IDFrontImg),
                IDMaskImgUrl = OtherPictureUrl(refused?.IDMaskImage),
                WorkerSystemTypeList = WorkerSystemTypeList()
            };
            SetMeta(ref meta, ErrorCode.Success);
            return result;
        }

        /// <summary>
        /// 申请认证：身份证正反面取上传的文件（按名称 IDFrontImg/IDMaskImage，或依次两张），没有上传时取 json 中已有的文件名
        /// </summary>
        public bool CertificationApply(dynamic acceptform, ref Meta meta, Collection<HttpContent> files)
        {
            DomainModel.Aggregate.Worker worker = GetWorker(acceptform, ref meta);
            if (worker == null)
            {
                return false;
            }
            int workerId = worker.Id;
            var repository = Ioc.Kernel.Get<IWorkerCertificationRepository>();
            // Only an application still under review blocks a new one; an approved or refused
            // application does not.
            if (repository.Count(a => a.WorkerId == workerId && !a.IsDelete && a.ApplicationFormsStatus == ApplicationFormsStatusEnum.Applying) > 0)
            {
                SetMeta(ref meta, ErrorCode.auditing, "认证审核中，请勿重复提交");
                return false;
            }
            // ReadCertification writes its own error into meta, so a null here only needs to
            // return false.
            WorkerCertification certification = ReadCertification(acceptform, files, ref meta);
            if (certification == null)
            {
                return false;
            }
            // Photos are saved only after all checks pass, and the saved names replace any names
            // sent in the JSON before the record is added.
            SaveCertificationImages(certification, files);
            certification.WorkerId = workerId;
            repository.Add(certification);
            SetMeta(ref meta, ErrorCode.Success);
            return true;
        }

        /// <summary>
        /// 撤销认证：撤销已认证或认证中的申请（v1 可用 AID 指定申请）
        /// </summary>
        public bool CertificationRepeal(dynamic acceptform, ref Meta meta)
        {
            DomainModel.Aggregate.Worker worker = GetWorker(acceptform, ref meta);
            if (worker == null)
            {
                return false;
            }
            // A missing or non-numeric AID makes byId false, so the query drops its id test and
            // revokes the newest applying or approved record instead.
            string aid = acceptform.AID?.ToString();
            int id;
            bool byId = int.TryParse(aid, out id);
            int workerId = worker.Id;
            var repository = Ioc.Kernel.Get<IWorkerCertificationRepository>();
            WorkerCertification found = repository.All
                .Where(a => a.WorkerId == workerId && !a.IsDelete && (!byId || a.Id == id)
                            && (a.ApplicationFormsStatus == ApplicationFormsStatusEnum.Applying || a.ApplicationFormsStatus == ApplicationFormsStatusEnum.Success))
                .OrderByDescending(a => a.SubmitDate)
                .FirstOrDefault();
            if (found == null)
            {
                SetMeta(ref meta, ErrorCode.NoRecord, "没有可撤销的认证");
                return false;
            }
            // Revoking is a soft delete: the record stays with IsDelete set, and
            // LatestCertification and the pending check in CertificationApply both skip it.
            found.IsDelete = true;
            repository.Save(found);
            SetMeta(ref meta, ErrorCode.Success);
            return true;
        }

        #endregion

        #region 注册

        /// <summary>
        /// 校验工人是否绑定业务：有 Token 时查当前师傅，否则按 PhoneNumber 查
        /// </summary>
        public bool CheckHasAgent(dynamic acceptform, ref Meta meta)
        {
            // With a token present the worker comes from the token and PhoneNumber is ignored;
            // only without a token is the phone number required.
            string token = acceptform.Token?.ToString();
            string phone = acceptform.PhoneNumber?.ToString();
            DomainModel.Aggregate.Worker worker;
            if (!string.IsNullOrEmpty(token))
            {
                worker = GetWorker(acceptform, ref meta);
                if (worker == null)
                {
                    return false;
                }
            }
            else if (string.IsNullOrWhiteSpace(phone))
            {
                SetMeta(ref meta, ErrorCode.ParamsHasNull, "请输入手机号");
                return false;
            }
            else
            {
                // First can return null for an unknown phone; BoundAgent(null) then returns null,
                // so an unregistered number gets the same agentNotExist error as a worker without
                // an agent.
                worker = Ioc.Kernel.Get<IWorkerRepository>().First(a => a.PhoneNumber == phone && !a.IsDelete);
            }
            if (BoundAgent(worker) == null)
            {
                SetMeta(ref meta, ErrorCode.agentNotExist, "该手机号尚未绑定业务人员，请先联系业务人员");
                return false;
            }
            SetMeta(ref meta, ErrorCode.Success);
            return true;
        }

        /// <summary>
        /// 工人邀请注册：邀请人（已注册师傅）代替业务绑定；校验被邀请人的验证码和邀请人，通过后由服务端直接发送注册验证码到被邀请人手机
        /// </summary>
        public bool CheckHasAgentEx(dynamic acceptform, ref Meta meta)
        {
            string phone = acceptform.PhoneNumber?.ToString();
            string captcha = acceptform.Captcha?.ToString();
            string referrerPhone = acceptform.ReferrerPhoneNumber?.ToString();
            // All three values must be non-blank before any lookup is made.
            if (string.IsNullOrWhiteSpace(phone) || string.IsNullOrWhiteSpace(captcha) || string.IsNullOrWhiteSpace(referrerPhone))
            {
                SetMeta(ref meta, ErrorCode.ParamsHasNull);
                return false;
            }
            // The captcha key is the register type name followed by the invitee's phone, the same
            // key Register checks again later.
            if (!CheckCaptcha(CaptchaType.Register.ToString() + phone, captcha, ref meta, true))
            {
                return false;
            }
            // The referrer must already have a login (UserId not 0); worker records that Register
            // creates keep UserId 0 and cannot invite.
            DomainModel.Aggregate.Worker referrer = Ioc.Kernel.Get<IWorkerRepository>().First(a => a.PhoneNumber == referrerPhone && a.UserId != 0 && !a.IsDelete);
            if (referrer == null)
            {
                SetMeta(ref meta, ErrorCode.INVALID_RECOMMEND_CODE, "邀请人不存在");
                return false;
            }
            //由服务端直接发送注册验证码到被邀请人手机
            return SendCaptcha(new JObject { ["clien"] = CaptchaType.Register.ToString(), ["PhoneNumber"] = phone }, ref meta);
        }

        /// <summary>
        /// 工人注册：建师傅（尚无登录账号）、注册申请（工人注册审核）和认证申请，审核通过后开通账号
        /// </summary>
        public void Register(dynamic acceptform, ref Meta meta, Collection<HttpContent> files)
        {
            // The phone comes from PhoneNumber, or from UserName when PhoneNumber is absent, and
            // is trimmed; the password is only null-checked here because CheckPasswordPattern
            // judges its content.
            string phone = (acceptform.PhoneNumber ?? acceptform.UserName)?.ToString().Trim();
            string captcha = acceptform.Captcha?.ToString();
            string password = acceptform.PassWord?.ToString();
            string referrerPhone = acceptform.ReferrerPhoneNumber?.ToString();
            if (string.IsNullOrWhiteSpace(phone) || string.IsNullOrWhiteSpace(captcha) || password == null)
            {
                SetMeta(ref meta, ErrorCode.ParamsHasNull);
                return;
            }
            if (!new Helper().CheckPasswordPattern(password, ref meta))
            {
                return;
            }
            // The confirmation must match the password exactly.
            if (password != acceptform.ConfirmPassWord?.ToString())
            {
                SetMeta(ref meta, ErrorCode.ParameterError, "两次输入的密码不一致");
                return;
            }
            // An existing worker login for this phone stops registration; a worker record without
            // a login does not.
            if (Ioc.Kernel.Get<IUserRepository>().First(a => a.LoginName == phone && a.UserType == UserType.Worker) != null)
            {
                SetMeta(ref meta, ErrorCode.手机号已存在);
                return;
            }
            // Finds the newest undeleted worker-register application still in audit or in
            // personnel-file review.
            WorkerRegisterApplicationForms pending = Ioc.Kernel.Get<IWorkerRegisterApplicationFormsRepository>().All
                .Where(a => a.PhoneNumber == phone && !a.IsDelete && a.AuditFlow != null && a.AuditFlow.AuditTemplate == AuditTemplateEnum.WorkerRegisterAudit
                            && (a.ApplicationFormsStatus == ApplicationFormsStatusEnum.Auditing || a.ApplicationFormsStatus == ApplicationFormsStatusEnum.PersonnelFilesReview))
                .OrderByDescending(a => a.ApplicationFormsCreateDate)
                .FirstOrDefault();
            if (pending != null)
            {
                // Whole days since that application feed the wait shown: 0 gives "7", 2 gives "5",
                // 6 gives "1", and 7 or more also gives "1", so the message never promises less
                // than one working day.
                int days = (DateTime.Now - pending.ApplicationFormsCreateDate).Days;
                SetMeta(ref meta, ErrorCode.auditing, "审核将会在" + (days <= 6 ? (days >= 1 ? (7 - days).ToString() : "7") : "1") + "个工作日内完成，请耐心等待！");
                return;
            }
            var workerRepository = Ioc.Kernel.Get<IWorkerRepository>();
            // A worker record with this phone and no login yet is reused; when there is none, a
            // new one is made inside the transaction below.
            DomainModel.Aggregate.Worker worker = workerRepository.First(a => a.PhoneNumber == phone && a.UserId == 0 && !a.IsDelete);
            DomainModel.Aggregate.Worker referrer = null;
            // A referrer is optional, but a referrer phone that is given must belong to a worker
            // with a login, or registration stops.
            if (!string.IsNullOrWhiteSpace(referrerPhone))
            {
                referrer = workerRepository.First(a => a.PhoneNumber == referrerPhone && a.UserId != 0 && !a.IsDelete);
                if (referrer == null)
                {
                    SetMeta(ref meta, ErrorCode.INVALID_RECOMMEND_CODE, "邀请人不存在");
                    return;
                }
            }
            //业务：本人绑定的，其次邀请人的，最后总部
            Agent agent = BoundAgent(worker) ?? BoundAgent(referrer)
                          ?? Ioc.Kernel.Get<IAgentRepository>().First(a => a.Code == "ZJSH" && a.IsEnable && !a.IsDelete);
            // BoundAgent counts only enabled, undeleted agents, so the worker's own agent is tried
            // first, then the referrer's, then the agent with code "ZJSH"; null means none of the
            // three exists.
            if (agent == null)
            {
                SetMeta(ref meta, ErrorCode.agentNotExist, "该区域不存在代理商");
                return;
            }
            // Step No 1 of the worker-register audit template becomes the current step of the new
            // application's audit flow.
            AuditStep auditStep = Ioc.Kernel.Get<IAuditStepRepository>().First(a => a.AuditTemplateId == AuditTemplateEnum.WorkerRegisterAudit && a.No == 1);
            if (auditStep == null)
            {
                SetMeta(ref meta, ErrorCode.SystemError, "工人注册审核的审核模版不存在");
                return;
            }
            WorkerCertification certification = ReadCertification(acceptform, files, ref meta);
            if (certification == null)
            {
                return;
            }
            // The captcha is checked only after data and photos pass, just before the photos are
            // saved.
            if (!CheckCaptcha(CaptchaType.Register.ToString() + phone, captcha, ref meta, true))
            {
                return;
            }
            SaveCertificationImages(certification, files);

            // The worker, the application and the certification are written through one unit of
            // work, so they commit or roll back together.
            var unitOfWork = Ioc.Kernel.Get<IUnitOfWork>();
            using (ITransaction tran = unitOfWork.BeginTransaction())
            {
                // Each repository is built with this "unitOfWork" argument so its writes belong to
                // the transaction above.
                var param = new ConstructorArgument("unitOfWork", unitOfWork, true);
                try
                {
                    // The worker is saved before the two forms because both copy worker.Id.
                    worker = worker ?? new DomainModel.Aggregate.Worker { PhoneNumber = phone };
                    worker.Name = certification.RealName;
                    worker.AgentId = agent.Id;
                    Ioc.Kernel.Get<IWorkerRepository>(param).Save(worker);

                    // No user record is created here, so the chosen password travels on the
                    // application; RecommendCode holds the referrer's phone, or null without a
                    // referrer.
                    Ioc.Kernel.Get<IWorkerRegisterApplicationFormsRepository>(param).Add(new WorkerRegisterApplicationForms
                    {
                        AuditFlow = new AuditFlow { AuditStepNow = auditStep, AuditTemplate = auditStep.AuditTemplateId },
                        IsDelete = false,
                        ApplicationFormsCreateDate = DateTime.Now,
                        PhoneNumber = phone,
                        WorkerId = worker.Id,
                        ApplicationFormsStatus = ApplicationFormsStatusEnum.Auditing,
                        Password = password,
                        Name = certification.RealName,
                        IdentityCard = certification.IdNumber,
                        RecommendCode = referrer?.PhoneNumber,
                        AgentId = agent.Id
                    });

                    certification.WorkerId = worker.Id;
                    Ioc.Kernel.Get<IWorkerCertificationRepository>(param).Add(certification);
                    tran.Commit();
                }
                catch (Exception e)
                {
                    // Any exception rolls the transaction back, is logged and returns SystemError,
                    // so no SMS is sent.
                    tran.RollBack();
                    LoggerHelper.Error(e.Message, e);
                    SetMeta(ref meta, ErrorCode.SystemError);
                    return;
                }
            }
            // Sent only after a commit; the message template is filled with the
            // WorkerRegisterAuditDays setting, or "7" when that setting is absent.
            SMS.Instance.SendSMS(phone, string.Format(MessageHelper.GetMessageContent("workerRegSucceed", "content"),
                ConfigurationManager.AppSettings["WorkerRegisterAuditDays"] ?? "7"), false);
            SetMeta(ref meta, ErrorCode.Success);
        }

        #endregion

        #region 钱包

        /// <summary>
        /// 获取我的收支记录（一页）及搜索总金额、可用余额
        /// </summary>
        public SettlementResponse MySettlemet(dynamic acceptform, ref Meta meta)
        {
            DomainModel.Aggregate.Worker worker = GetWorker(acceptform, ref meta);
            if (worker == null)
            {
                return null;
            }
            var result = new SettlementResponse();
            // The summary variant adds the summed amount and the balance on top of the paged list;
            // MySettlemetList below fills only the list.
            FillSettlementSummary(result, acceptform, worker);
            SetMeta(ref meta, ErrorCode.Success);
            return result;
        }

        /// <summary>
        /// 获取我的收支记录（一页，报表使用）
        /// </summary>
        public SettlementInfoResponseList MySettlemetList(dynamic acceptform, ref Meta meta)
        {
            DomainModel.Aggregate.Worker worker = GetWorker(acceptform, ref meta);
            if (worker == null)
            {
                return null;
            }
            var result = new SettlementInfoResponseList();
            FillSettlements(result, acceptform, worker);
            SetMeta(ref meta, ErrorCode.Success);
            return result;
        }

        /// <summary>
        /// 获取我的收支记录及统计；Token 已由调用方校验
        /// </summary>
        public SettlementInfoResponseListEx MySettlemetListEx(dynamic acceptform, int userId, ref Meta meta)
        {
            // The caller has already checked the token and passes the user id, so GetWorker is not
            // used; a missing worker returns an empty result object, not null, with the error in
            // meta.
            var result = new SettlementInfoResponseListEx();
            DomainModel.Aggregate.Worker worker = Ioc.Kernel.Get<IWorkerRepository>().First(a => a.UserId == userId && !a.IsDelete);
            if (worker == null)
            {
                SetMeta(ref meta, ErrorCode.Error_Get_WorkerIsNotExist);
                return result;
            }
            FillSettlementSummary(result, acceptform, worker);
            SetMeta(ref meta, ErrorCode.Success);
            return result;
        }

        /// <summary>
        /// 结算明细
        /// </summary>
        public SettlementDetailResponse MySettlemetDetail(dynamic acceptform, ref Meta meta)
        {
            DomainModel.Aggregate.Worker worker = GetWorker(acceptform, ref meta);
            if (worker == null)
            {
                return null;
            }
            string idText = acceptform.SettlementId?.ToString();
            int id;
            int userId = worker.UserId;
            // The record must match both the id and this worker's user id, so another worker's
            // settlement gives Settlement_isnotexist just like an unknown or non-numeric id.
            WorkerSettlement found = int.TryParse(idText, out id)
                ? Ioc.Kernel.Get<IWorkerSettlementRepository>().First(a => a.Id == id && a.UserId == userId && !a.IsDelete)
                : null;
            if (found == null)
            {
                SetMeta(ref meta, ErrorCode.Settlement_isnotexist);
                return null;
            }
            SettlementInfoResponse info = ToSettlementInfo(found, worker);
            var result = new SettlementDetailResponse { Title = info.SettlementType, Content = info.Amount, SettlementDetail = new List<SettlementDetailResponse>() };
            // add skips empty values, so rows such as 提现状态 and 失败原因 appear only for withdrawal
            // records that ToSettlementInfo could link to an application.
            Action<string, string> add = (title, content) =>
            {
                if (!string.IsNullOrEmpty(content))
                {
                    result.SettlementDetail.Add(new SettlementDetailResponse { Title = title, Content = content });
                }
            };
            // Rows are added in this fixed order, which is the order the client shows them in.
            add("结算时间", info.SettlementDate);
            add("创建时间", info.CreationTime);
            add("服务类别", info.ServiceTypeName);
            add("客户姓名", info.RealName);
            add("交易单号", found.TradeNo);
            add("提现状态", info.IsSucceed);
            add("失败原因", info.ReasonForPayment);
            add("结算说明", found.Remark);
            SetMeta(ref meta, ErrorCode.Success);
            return result;
        }

        /// <summary>
        /// 获取提现账号
        /// </summary>
        public UserAccountInfoList GetUserAccountInfoList(dynamic acceptform, ref Meta meta)
        {
            DomainModel.Aggregate.Worker worker = GetWorker(acceptform, ref meta);
            if (worker == null)
            {
                return null;
            }
            int userId = worker.UserId;
            var result = new UserAccountInfoList();
            // Lists every undeleted withdrawal account of the worker's user, bank cards and Alipay
            // alike.
            foreach (UserAccountInfo item in Ioc.Kernel.Get<IUserAccountInfoRepository>().Find(a => a.UserId == userId && !a.IsDelete))
            {
                result.List.Add(ToUserAccountInfoResponse(item));
            }
            SetMeta(ref meta, ErrorCode.Success);
            return result;
        }

        /// <summary>
        /// 获取支付宝提现账号、姓名（没有时姓名取师傅姓名）
        /// </summary>
        public UserAlipayAccount GetUserAliPayAccount(dynamic acceptform, ref Meta meta)
        {
            DomainModel.Aggregate.Worker worker = GetWorker(acceptform, ref meta);
            if (worker == null)
            {
                return null;
            }
            int userId = worker.UserId;
            // Takes the first undeleted Alipay account; with none, the account comes back as ""
            // and the name falls back to the worker's name, and the call still reports Success.
            UserAccountInfo alipay = Ioc.Kernel.Get<IUserAccountInfoRepository>()
                .First(a => a.UserId == userId && a.AccountType == UserGetMoneyTypeEnum.Alipay && !a.IsDelete);
            SetMeta(ref meta, ErrorCode.Success);
            return new UserAlipayAccount
            {
                aliPayAccount = alipay?.AccountCode ?? "",
                aliPayRealname = alipay?.Realname ?? worker.Name
            };
        }

        /// <summary>
        /// 提现申请：到 UserAccountId 指定的账号，或（byAlipay）到请求中的支付宝账号；同一师傅同一金额加 Redis 锁
        /// </summary>
        public void WithdrawApply(dynamic acceptform, ref Meta meta, bool byAlipay)
        {
            DomainModel.Aggregate.Worker worker = GetWorker(acceptform, ref meta);
            if (worker == null)
            {
                return;
            }
            string amountText = acceptform.Amount?.ToString();
            decimal amount;
            // The amount parses with the invariant culture and NumberStyles.Number, so "1,000.50"
            // reads as 1000.50; zero, negative or unparsable amounts are refused.
            if (!decimal.TryParse(amountText, NumberStyles.Number, CultureInfo.InvariantCulture, out amount) || amount <= 0)
            {
                SetMeta(ref meta, ErrorCode.ParameterError, "提现金额必须大于0。");
                return;
            }
            string accountIdText = acceptform.UserAccountId?.ToString();
            int userAccountId;
            // A missing or non-numeric UserAccountId leaves 0, which WithdrawApplyWithRedisLock
            // then looks up as an account id; the Alipay path does not use it.
            int.TryParse(accountIdText, out userAccountId);
            string aliPayAccount = acceptform.aliPayAccount?.ToString();
            string aliPayRealname = acceptform.aliPayRealname?.ToString();
            int userId = worker.UserId;
            // First guard: an existing cache entry for this user and amount refuses the request
            // before any account is read.
            string key = string.Format(CACHE_KEY_WORKER_WITHDRAW, userId, amount);
            //防止连续点击：10 秒内同一金额的提现申请只受理一次
            if (BELVADEX.Caller.Framework.CacheHelper.GetCache(key) != null)
            {
                SetMeta(ref meta, ErrorCode.REFUSE_FOR_EXCEED_WITHDRAW);
                return;
            }
            // The entry lives for WithdrawLockTime (10 seconds) and is not removed afterwards, so
            // repeating the same amount within that window is refused even when the first attempt
            // failed.
            BELVADEX.Caller.Framework.CacheHelper.SetCache(key, amountText, WithdrawLockTime);

            var lockFunArgs = new RedisLockArgsOfWithdrawApply
            {
                userId = userId,
                userAccountId = userAccountId,
                withdrawAmount = amount,
                aliPayAccount = aliPayAccount,
                aliPayRealname = aliPayRealname,
                autoAlipay = byAlipay
            };
            // Second guard: OverlappingWork runs WithdrawApplyWithRedisLock under the same key and
            // duration; a null result is reported with the same refusal code as the cache hit.
            Meta result = RedisHelper.OverlappingWork<RedisLockArgsOfWithdrawApply, Meta>(key, WithdrawLockTime, WithdrawApplyWithRedisLock, lockFunArgs);
            if (result == null)
            {
                SetMeta(ref meta, ErrorCode.REFUSE_FOR_EXCEED_WITHDRAW);
                return;
            }
            // The locked step builds its own Meta, so its code and message are copied into the
            // caller's meta here.
            meta.ErrorCode = result.ErrorCode;
            meta.ErrorMsg = result.ErrorMsg;
        }

        /// <summary>
        /// 添加提现账号（AccountType 1支付宝，2银行卡），写入调用方的工作单元；tokenform 提供 Token
        /// </summary>
        public object AddUserAccountInfo(dynamic acceptform, dynamic tokenform, ref Meta meta, ConstructorArgument dbParam)
        {
            // The token is read from tokenform while the account fields come from acceptform.
            DomainModel.Aggregate.Worker worker = GetWorker(tokenform, ref meta);
            if (worker == null)
            {
                return null;
            }
            string typeText = acceptform.AccountType?.ToString();
            string accountCode = acceptform.AccountCode?.ToString();
            string realname = acceptform.Realname?.ToString();
            string bankName = acceptform.BankName?.ToString();
            int type;
            // The type must be an integer defined in UserGetMoneyTypeEnum; IsDefined stops any
            // other number from being cast into the enum.
            if (!int.TryParse(typeText, out type) || !System.Enum.IsDefined(typeof(UserGetMoneyTypeEnum), type))
            {
                SetMeta(ref meta, ErrorCode.ParameterError, "账户类型错误");
                return null;
            }
            // Account code and real name are always required; a bank name only for bank cards.
            if (string.IsNullOrWhiteSpace(accountCode) || string.IsNullOrWhiteSpace(realname)
                || ((UserGetMoneyTypeEnum)type == UserGetMoneyTypeEnum.Bankcard && string.IsNullOrWhiteSpace(bankName)))
            {
                SetMeta(ref meta, ErrorCode.ParamsHasNull);
                return null;
            }
            var entity = new UserAccountInfo
            {
                UserId = worker.UserId,
                AccountType = (UserGetMoneyTypeEnum)type,
                AccountCode = accountCode,
                Realname = realname,
                BankName = bankName,
                BankCity = acceptform.BankCity?.ToString(),
                IsDelete = false
            };
            // Built with the caller's dbParam, so the new account joins the caller's unit of work
            // and is committed or dropped with it.
            Ioc.Kernel.Get<IUserAccountInfoRepository>(dbParam).Add(entity);
            SetMeta(ref meta, ErrorCode.Success);
            return ToUserAccountInfoResponse(entity);
        }

        /// <summary>
        /// 删除提现账号（UserAccountId），写入调用方的工作单元
        /// </summary>
        public void DeleteUserAccountInfo(dynamic acceptform, ref Meta meta, ConstructorArgument dbParam)
        {
            DomainModel.Aggregate.Worker worker = GetWorker(acceptform, ref meta);
            if (worker == null)
            {
                return;
            }
            string idText = acceptform.UserAccountId?.ToString();
            int id;
            int userId = worker.UserId;
            var repository = Ioc.Kernel.Get<IUserAccountInfoRepository>(dbParam);
            // The account must be undeleted and belong to this user, so another user's id gives
            // 提现账号不存在 like an unknown or non-numeric one.
            UserAccountInfo found = int.TryParse(idText, out id) ? repository.First(a => a.Id == id && a.UserId == userId && !a.IsDelete) : null;
            if (found == null)
            {
                SetMeta(ref meta, ErrorCode.NoRecord, "提现账号不存在");
                return;
            }
            // Deleting is a soft delete written through the caller's unit of work.
            found.IsDelete = true;
            repository.Save(found);
            SetMeta(ref meta, ErrorCode.Success);
        }

        #endregion

        #region 私有方法

        /// <summary>
        /// 在 Redis 锁内：校验账号和余额，建提现申请（提现审核），冻结金额，记流水和结算记录
        /// </summary>
        private Meta WithdrawApplyWithRedisLock(RedisLockArgsOfWithdrawApply args)
        {
            int userId = args.userId, userAccountId = args.userAccountId;
            decimal amount = args.withdrawAmount;
            bool byAlipay = args.autoAlipay;
            string aliPayAccount = args.aliPayAccount, aliPayRealname = args.aliPayRealname;
            var meta = new Meta();
            // With byAlipay the user's Alipay account is reused, or a new unsaved one is made, so
            // that side never yields null; otherwise the account must be the user's own undeleted
            // account with the given id.
            UserAccountInfo target = byAlipay
                ? Ioc.Kernel.Get<IUserAccountInfoRepository>().First(a => a.UserId == userId && a.AccountType == UserGetMoneyTypeEnum.Alipay && !a.IsDelete)
                  ?? new UserAccountInfo { UserId = userId, AccountType = UserGetMoneyTypeEnum.Alipay }
                : Ioc.Kernel.Get<IUserAccountInfoRepository>().First(a => a.Id == userAccountId && a.UserId == userId && !a.IsDelete);
            if (target == null)
            {
                SetMeta(ref meta, ErrorCode.NoRecord, "绑定账号不存在");
                return meta;
            }
            Account account = Ioc.Kernel.Get<IAccountRepository>().First(a => a.UserId == userId);
            // Checked inside the lock against Balance: balance 80 with amount 100 is refused,
            // while balance 100 with amount 100 passes.
            if (account == null || account.Balance < amount)
            {
                SetMeta(ref meta, ErrorCode.REFUSE_FOR_EXCEED_WITHDRAW, "可提现余额不足，不能申请提现");
                return meta;
            }
            // Step No 1 of the WithdrawAccount audit template becomes the current step of the
            // withdrawal's audit flow.
            AuditStep auditStep = Ioc.Kernel.Get<IAuditStepRepository>().First(a => a.AuditTemplateId == AuditTemplateEnum.WithdrawAccount && a.No == 1);
            if (auditStep == null)
            {
                SetMeta(ref meta, ErrorCode.SystemError, "提现审核不存在");
                return meta;
            }

            // The account update, the withdrawal, the ledger line and the settlement record commit
            // or roll back together.
            var unitOfWork = Ioc.Kernel.Get<IUnitOfWork>();
            using (ITransaction tran = unitOfWork.BeginTransaction())
            {
                var param = new ConstructorArgument("unitOfWork", unitOfWork, true);
                try
                {
                    //用支付宝提现：记下本次的支付宝账号
                    if (byAlipay)
                    {
                        // The Alipay account and name from the request overwrite what the account
                        // held, and an Alipay account made above is saved here for the first time.
                        target.AccountCode = aliPayAccount;
                        target.Realname = aliPayRealname;
                        Ioc.Kernel.Get<IUserAccountInfoRepository>(param).Save(target);
                    }
                    DateTime now = DateTime.Now;
                    // The code is "TX", the local time to the millisecond, then the user id; it
                    // becomes the withdrawal's WithdrawalCode, the ledger line's Code and the
                    // settlement's TradeNo, and ToSettlementInfo follows TradeNo back to the
                    // withdrawal.
                    string code = "TX" + now.ToString("yyyyMMddHHmmssfff") + userId;
                    // Only the fields matching the account type get the account code: a bank-card
                    // withdrawal leaves the Alipay fields null and an Alipay one leaves Bankcard
                    // null.
                    Ioc.Kernel.Get<IAccountWithdrawalsRepository>(param).Add(new AccountWithdrawals
                    {
                        UserId = userId,
                        UserType = UserType.Worker,
                        WithdrawalCode = code,
                        ApplyAmount = amount,
                        ApplyTime = now,
                        ApplyStatus = ApplyStatusEnum.Doing,
                        UserGetMoneyType = target.AccountType,
                        Bankcard = target.AccountType == UserGetMoneyTypeEnum.Bankcard ? target.AccountCode : null,
                        BankName = target.BankName,
                        aliPayAccount = target.AccountType == UserGetMoneyTypeEnum.Alipay ? target.AccountCode : null,
                        aliPayRealname = target.AccountType == UserGetMoneyTypeEnum.Alipay ? target.Realname : null,
                        AuditFlow = new AuditFlow { AuditStepNow = auditStep, AuditTemplate = auditStep.AuditTemplateId },
                        IsDelete = false
                    });
                    // The amount is moved from Balance into BalanceLock: Balance 300 and amount
                    // 100 leave Balance 200 and add 100 to BalanceLock.
                    account.Balance -= amount;
                    account.BalanceLock += amount;
                    Ioc.Kernel.Get<IAccountRepository>(param).Save(account);
                    string remark = "提现至" + target.AccountType.GetDescriptionFromEnumValue() + target.AccountCode;
                    // The ledger line records the withdrawal as a negative amount.
                    Ioc.Kernel.Get<IAccountDetailRepository>(param).Add(new AccountDetail
                    {
                        AccountId = account.Id,
                        Code = code,
                        Time = now,
                        OperateType = SettlementTypeEnum.Withdraw,
                        Money = -amount,
                        Remark = remark,
                        OwnerId = userId,
                        OperateOwnerId = userId
                    });
                    // The settlement keeps the amount positive with IsMinus true; ToSettlementInfo
                    // shows it with "-" and FillSettlementSummary subtracts it.
                    Ioc.Kernel.Get<IWorkerSettlementRepository>(param).Add(new WorkerSettlement
                    {
                        UserId = userId,
                        SettlementType = SettlementTypeEnum.Withdraw,
                        SettlementAmount = amount,
                        IsMinus = true,
                        SettlementTime = now,
                        CreationTime = now,
                        TradeNo = code,
                        Remark = remark
                    });
                    tran.Commit();
                }
                catch (Exception e)
                {
                    // A failure rolls back every write, is logged and returns SystemError in the
                    // step's own meta.
                    tran.RollBack();
                    LoggerHelper.Error(e.Message, e);
                    SetMeta(ref meta, ErrorCode.SystemError);
                    return meta;
                }
            }
            SetMeta(ref meta, ErrorCode.Success);
            return meta;
        }

        /// <summary>
        /// 读取认证资料（工种类型、姓名、身份证号、附加条件、授权、组长）并检查身份证照片；不合格时写入 meta 并返回 null
        /// </summary>
        private static WorkerCertification ReadCertification(dynamic acceptform, Collection<HttpContent> files, ref Meta meta)
        {
            string typeText = acceptform.WorkerSystemType?.ToString();
            string realName = acceptform.RealName?.ToString();
            // The ID number is accepted as IdNumber or IDNumber, IdNumber first.
            string idNumber = (acceptform.IdNumber ?? acceptform.IDNumber)?.ToString();
            if (string.IsNullOrWhiteSpace(typeText) || string.IsNullOrWhiteSpace(realName) || string.IsNullOrWhiteSpace(idNumber))
            {
                SetMeta(ref meta, ErrorCode.ParamsHasNull);
                return null;
            }
            int typeId;
            // The type must be the numeric id of an undeleted worker type; a non-numeric value
            // gives the same error as an unknown id.
            WorkerSystemType type = int.TryParse(typeText, out typeId)
                ? Ioc.Kernel.Get<IWorkerSystemTypeRepository>().First(a => a.Id == typeId && !a.IsDelete)
                : null;
            if (type == null)
            {
                SetMeta(ref meta, ErrorCode.ParameterError, "工种类型不存在");
                return null;
            }
            // New certifications start as Applying with SubmitDate now; the (object) cast lets
            // ReadConditions bind statically rather than through the dynamic argument.
            var certification = new WorkerCertification
            {
                WorkerSystemTypeId = type.Id,
                RealName = realName,
                IdNumber = idNumber,
                IDFrontImg = acceptform.IDFrontImg?.ToString(),
                IDMaskImage = acceptform.IDMaskImage?.ToString(),
                AdditionalConditions = ReadConditions((object)acceptform.AdditionalConditions),
                IsEntrust = IsOn(acceptform.IsEntrust?.ToString()),
                Leader = IsOn(acceptform.Leader?.ToString()),
                SubmitDate = DateTime.Now,
                ApplicationFormsStatus = ApplicationFormsStatusEnum.Applying,
                IsDelete = false
            };
            // Each side passes with either an upload FindCertificationFile picks for it or a
            // non-blank file name in the JSON; lacking either side fails with
            // DataIdentityCradErro.
            if ((FindCertificationFile(files, 0) == null && string.IsNullOrWhiteSpace(certification.IDFrontImg))
                || (FindCertificationFile(files, 1) == null && string.IsNullOrWhiteSpace(certification.IDMaskImage)))
            {
                SetMeta(ref meta, ErrorCode.DataIdentityCradErro, "必须提供身份证扫描件，正反面各一张！");
                return null;
            }
            return certification;
        }

        /// <summary>
        /// 保存上传的身份证正反面，替换认证资料中的文件名
        /// </summary>
        private static void SaveCertificationImages(WorkerCertification certification, Collection<HttpContent> files)
        {
            // A name is replaced only when an upload is found for that side; otherwise the JSON
            // name stays.
            HttpContent front = FindCertificationFile(files, 0);
            HttpContent mask = FindCertificationFile(files, 1);
            if (front != null)
            {
                certification.IDFrontImg = UploadResource.SaveFile(front, "Other");
            }
            if (mask != null)
            {
                certification.IDMaskImage = UploadResource.SaveFile(mask, "Other");
            }
        }

        /// <summary>
        /// 身份证照片（0 正面，1 反面）：按上传名称取；都没有按名称上传时依次取第一、第二个文件
        /// </summary>
        private static HttpContent FindCertificationFile(Collection<HttpContent> files, int index)
        {
            if (files == null || files.Count == 0)
            {
                return null;
            }
            // Content-Disposition names may arrive in quotes, so the quotes are trimmed before the
            // case-insensitive comparison.
            Func<HttpContent, string> nameOf = f => f.Headers.ContentDisposition?.Name?.Trim('"');
            HttpContent named = files.FirstOrDefault(f => string.Equals(nameOf(f), CertificationFileNames[index], StringComparison.OrdinalIgnoreCase));
            // Once any upload uses one of the two names, position is not used: uploading only
            // "IDFrontImg" gives that file for index 0 and null for index 1, so the back must then
            // come from its JSON name.
            if (named != null || files.Any(f => CertificationFileNames.Contains(nameOf(f), StringComparer.OrdinalIgnoreCase)))
            {
                return named;
            }
            // With no named uploads, the first file is the front and the second the back; a single
            // file leaves the back null.
            return files.ElementAtOrDefault(index);
        }

        /// <summary>
        /// 附加认证条件：数组按逗号连接，其余原样
        /// </summary>
        private static string ReadConditions(object value)
        {
            // A JSON array ["A","B"] becomes "A,B", which GetCertificationInfo splits again; a
            // plain string passes unchanged and null stays null.
            var array = value as JArray;
            return array != null ? string.Join(",", array.Select(t => t.ToString())) : value?.ToString();
        }

        /// <summary>
        /// "1" or "true" in any case counts as on; anything else, null included, is off.
        /// </summary>
        private static bool IsOn(string value)
        {
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 师傅最新的一条有效认证申请（限定状态）
        /// </summary>
        private static WorkerCertification LatestCertification(int workerId, params ApplicationFormsStatusEnum[] statuses)
        {
            // Returns the newest undeleted application whose status is one of those given, or null
            // when none match.
            return Ioc.Kernel.Get<IWorkerCertificationRepository>()
                .Find(a => a.WorkerId == workerId && !a.IsDelete)
                .Where(a => statuses.Contains(a.ApplicationFormsStatus))
                .OrderByDescending(a => a.SubmitDate)
                .FirstOrDefault();
        }

        private static List<WorkerSystemTypeResponse> WorkerSystemTypeList()
        {
            // Lists every undeleted worker type with its id as text for the client's picker.
            return Ioc.Kernel.Get<IWorkerSystemTypeRepository>().Find(a => !a.IsDelete)
                .Select(a => new WorkerSystemTypeResponse { Id = a.Id.ToString(), Name = a.Name, AdditionalConditions = a.AdditionalConditions })
                .ToList();
        }

        /// <summary>
        /// 师傅绑定的有效代理商
        /// </summary>
        private static Agent BoundAgent(DomainModel.Aggregate.Worker worker)
        {
            // A null worker or a null AgentId returns null without a query; a disabled or deleted
            // agent also gives null.
            int? agentId = worker?.AgentId;
            return agentId == null ? null : Ioc.Kernel.Get<IAgentRepository>().First(a => a.Id == agentId && a.IsEnable && !a.IsDelete);
        }

        private static string OtherPictureUrl(string name)
        {
            // An empty name gives "" instead of a bare path prefix.
            return string.IsNullOrEmpty(name) ? "" : PicturePath.OtherPicturePath + name;
        }

        private static string HeadPictureUrl(DomainModel.Aggregate.Worker worker)
        {
            // Uses the 1x1 head-picture path; an empty portrait gives "".
            return string.IsNullOrEmpty(worker.HeadPortrait) ? "" : PicturePath.HeadPicturePathFor1x1 + worker.HeadPortrait;
        }

        /// <summary>
        /// The account type is shown by its enum description; real name and bank city are not
        /// returned.
        /// </summary>
        private static UserAccountInfoResponse ToUserAccountInfoResponse(UserAccountInfo item)
        {
            return new UserAccountInfoResponse
            {
                UserAccountId = item.Id.ToString(),
                BankName = item.BankName,
                UserAccount = item.AccountCode,
                UserAccountType = item.AccountType.GetDescriptionFromEnumValue()
            };
        }

        /// <summary>
        /// 收支记录加上搜索总金额和账户可用余额
        /// </summary>
        private static void FillSettlementSummary(SettlementResponse result, dynamic acceptform, DomainModel.Aggregate.Worker worker)
        {
            List<WorkerSettlement> found = FillSettlements(result, acceptform, worker);
            int userId = worker.UserId;
            Account account = Ioc.Kernel.Get<IAccountRepository>().First(a => a.UserId == userId);
            // Sums every matching record across all pages, not just the page returned: +200 and
            // -50 give 150, and a null amount counts as 0.
            result.Summary = found.Sum(a => a.IsMinus ? -(a.SettlementAmount ?? 0) : (a.SettlementAmount ?? 0)).ToAppDisplay();
            // A worker without an account shows a balance of 0.
            result.BalanceCredit = (account?.Balance ?? 0).ToAppDisplay();
        }

        /// <summary>
        /// 按条件（DateFrom/DateTo yyyy-MM-dd，SettlementType，KeyWord 与 SearchType 1包含 2开头 3结尾）查收支记录，
        /// 新的在前，把 PageIndex/PageSize 指定的一页填入 result；返回全部符合的记录
        /// </summary>
        private static List<WorkerSettlement> FillSettlements(SettlementInfoResponseList result, dynamic acceptform, DomainModel.Aggregate.Worker worker)
        {
            string pageIndexText = acceptform.PageIndex?.ToString();
            string pageSizeText = acceptform.PageSize?.ToString();
            string dateFromText = acceptform.DateFrom?.ToString();
            string dateToText = acceptform.DateTo?.ToString();
            string searchType = acceptform.SearchType?.ToString();
            string keyWord = acceptform.KeyWord?.ToString();
            string settlementType = acceptform.SettlementType?.ToString();
            int pageIndex, pageSize;
            // Non-numeric or below-1 values fall back to page 1 and size 10.
            if (!int.TryParse(pageIndexText, out pageIndex) || pageIndex < 1)
            {
                pageIndex = 1;
            }
            if (!int.TryParse(pageSizeText, out pageSize) || pageSize < 1)
            {
                pageSize = 10;
            }
            int userId = worker.UserId;
            IEnumerable<WorkerSettlement> rows = Ioc.Kernel.Get<IWorkerSettlementRepository>().Find(a => a.UserId == userId && !a.IsDelete);
            DateTime date;
            if (DateTime.TryParseExact(dateFromText, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                DateTime from = date;
                // Date filters use SettlementTime, falling back to CreationTime for unsettled
                // records; the same value orders the results.
                rows = rows.Where(a => (a.SettlementTime ?? a.CreationTime) >= from);
            }
            if (DateTime.TryParseExact(dateToText, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                // DateTo moves to midnight of the following day and is compared with <, so records
                // from any time on the DateTo day are kept.
                DateTime to = date.AddDays(1);
                rows = rows.Where(a => (a.SettlementTime ?? a.CreationTime) < to);
            }
            // Empty or "0" keeps every type; otherwise the enum's integer as text must equal the
            // value, so "5" matches type value 5.
            if (!string.IsNullOrEmpty(settlementType) && settlementType != "0")
            {
                rows = rows.Where(a => ((int)a.SettlementType).ToString() == settlementType);
            }
            if (!string.IsNullOrEmpty(keyWord))
            {
                // SearchType "2" matches a prefix, "3" a suffix, anything else a substring; Remark
                // or TradeNo may match, and null text never does.
                Func<string, bool> match = text => text != null
                    && (searchType == "2" ? text.StartsWith(keyWord) : searchType == "3" ? text.EndsWith(keyWord) : text.Contains(keyWord));
                rows = rows.Where(a => match(a.Remark) || match(a.TradeNo));
            }
            List<WorkerSettlement> found = rows.OrderByDescending(a => a.SettlementTime ?? a.CreationTime).ToList();
            // TotalCount counts every match before paging; page 2 of size 10 then takes matches 11
            // to 20.
            result.TotalCount = found.Count.ToString();
            foreach (WorkerSettlement item in found.Skip((pageIndex - 1) * pageSize).Take(pageSize))
            {
                result.List.Add(ToSettlementInfo(item, worker));
            }
            // The full list is returned so FillSettlementSummary can total all matches, not only
            // the page.
            return found;
        }

        /// <summary>
        /// 收支记录行：服务类别、客户来自记录所指的服务类型和客户；提现记录带上提现申请的状态和失败原因
        /// </summary>
        private static SettlementInfoResponse ToSettlementInfo(WorkerSettlement item, DomainModel.Aggregate.Worker worker)
        {
            // The amount gets "+" or "-" from IsMinus, and SettlementDate is "" for a record not
            // yet settled.
            var info = new SettlementInfoResponse
            {
                Id = item.Id.ToString(),
                SettlementType = item.SettlementType.GetDescriptionFromEnumValue(),
                Amount = (item.IsMinus ? "-" : "+") + (item.SettlementAmount ?? 0).ToAppDisplay(),
                SettlementDate = item.SettlementTime.HasValue ? Utility.ConvertDateTime(item.SettlementTime.Value) : "",
                CreationTime = Utility.ConvertDateTime(item.CreationTime),
                ServiceId = item.ServiceTypeId?.ToString(),
                componyId = worker.MerchantId?.ToString()
            };
            // Service type and client are each looked up per record only when the record carries
            // their id.
            if (item.ServiceTypeId != null)
            {
                info.ServiceTypeName = Ioc.Kernel.Get<IServiceTypeRepository>().First(a => a.Id == item.ServiceTypeId)?.Name;
            }
            if (item.ClientId != null)
            {
                var client = Ioc.Kernel.Get<IClientRepository>().First(a => a.Id == item.ClientId);
                info.RealName = client?.NickName;
                // The client picture uses the 1x1 head path and is "" when the client or its
                // portrait name is missing.
                info.OrderageImage = string.IsNullOrEmpty(client?.HeadPortrait?.Name) ? "" : PicturePath.HeadPicturePathFor1x1 + client.HeadPortrait.Name;
            }
            if (item.SettlementType == SettlementTypeEnum.Withdraw && !string.IsNullOrEmpty(item.TradeNo))
            {
                // Withdrawal records are linked to their application through TradeNo, which
                // WithdrawApplyWithRedisLock set equal to WithdrawalCode.
                AccountWithdrawals withdrawals = Ioc.Kernel.Get<IAccountWithdrawalsRepository>().First(a => a.WithdrawalCode == item.TradeNo);
                info.IsSucceed = withdrawals?.ApplyStatus.GetDescriptionFromEnumValue();
                info.ReasonForPayment = withdrawals?.CancelReason;
            }
            return info;
        }

        #endregion
    }
}
