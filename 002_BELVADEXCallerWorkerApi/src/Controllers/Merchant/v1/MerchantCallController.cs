/*
 * Two POST actions let a merchant user, identified by a Token in the JSON body, read their call
 * history and set whether they may be called back. Both follow the same path: reject a null body,
 * require a Token, verify it with Helper.VerifyToken, then look up the non-deleted merchant whose
 * UserId matches the token. GetCallRecord then loads the merchant's call logs into the response,
 * while CanBeCall parses a flag and hands it to BeCallProcessor. Outcomes are reported through the
 * Meta error code and message, and any exception is logged and turned into ErrorCode.Error.
 */
using DomainModel.Aggregate;
using DomainModel.Enum;
using DomainModel.Repository;
using DomainModel.Service;
using Newtonsoft.Json.Linq;
using Ninject;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using WebApiCommon;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.WorkerApi.Models.Merchants.Calls;

namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
    public class MerchantCallController : ApiController
    {
        /// <summary>
        /// Returns the merchant's call count, rank and call logs, newest first; on every failure
        /// path Body stays unset and only Meta carries the result.
        /// </summary>
        [HttpPost]
        public BaseResponse<MerchantCallRecordResponse> GetCallRecord(JObject obj)
        {
            BaseResponse<MerchantCallRecordResponse> br = new BaseResponse<MerchantCallRecordResponse>();
            if (null == obj)
            {
                br.Meta = new Meta
                {
                    ErrorCode = ((int)ErrorCode.InvalidParameter).ToString(),
                    ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.InvalidParameter)
                };
                return br;
            }

            // Read as dynamic, a missing JSON property comes back as null, so the null-conditional
            // ToString below yields a null string instead of throwing.
            dynamic json = obj;
            // Meta starts as Success and is only overwritten on a failure path, so reaching the
            // end untouched means the call succeeded.
            Meta meta = new Meta
            {
                ErrorCode = ((int)ErrorCode.Success).ToString(),
                ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success)
            };
            try
            {
                string Token = json.Token?.ToString();
                if (string.IsNullOrWhiteSpace(Token))
                {
                    meta.ErrorCode = ((int)ErrorCode.InvalidParameterToken).ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.InvalidParameterToken);
                    br.Meta = meta;
                    return br;
                }

                //账号是否有效
                var token = new Helper().VerifyToken(Token, ref meta);
                if (null == token)
                {
                    br.Meta = meta;
                    return br;
                }

                MerchantCallRecordResponse mcRP = new MerchantCallRecordResponse();
                // Only a merchant record that is not deleted and belongs to the token's user is
                // accepted.
                var merchant = Ioc.Kernel.Get<IMerchantRepository>().First(x => !x.IsDelete && x.UserId == token.UserId);
                if (null == merchant)
                {
                    meta.ErrorCode = ((int)ErrorCode.MerchantInfoEmpty).ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.MerchantInfoEmpty);
                    br.Meta = meta;
                    return br;
                }
                // Only logs whose OwnerType is SmallType.AfterSalesOwn and whose OwnerId is this
                // merchant are taken, ordered by Date descending so the latest call comes first.
                List<CallLog> log = Ioc.Kernel.Get<ICallLogRepository>().Find(x => x.OwnerType == (int)SmallType.AfterSalesOwn && x.OwnerId == merchant.Id).OrderByDescending(x => x.Date).ToList();
                if (null == log)
                {
                    br.Meta = meta;
                    br.Body = mcRP;
                    return br;
                }
                mcRP.CallCount = merchant.CallCount.ToString();
                // CalledTop is scaled to a percentage and truncated toward zero, e.g. 0.876
                // becomes 87.6 and then "87".
                mcRP.Rank = ((int)(merchant.CalledTop * 100f)).ToString();
                foreach (var each in log)
                {
                    mcRP.CallRecordList.Add(new MerchantCallRecord(each));
                }
                // Body is assigned only after the whole list is built, so an exception during
                // mapping leaves Body unset.
                br.Body = mcRP;
            }
            catch (Exception e)
            {
                // The exception is logged, and the client only sees the generic Error code and its
                // description.
                LoggerHelper.Error(e.Message, e);
                meta.ErrorCode = ((int)ErrorCode.Error).ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Error);
            }
            br.Meta = meta;
            return br;
        }

        /// <summary>
        /// 设置是否可以被回访
        /// </summary>
        /// <param name="obj">参数对象</param>
        /// <returns>返回对象</returns>
        [HttpPost]
        public BaseResponse<object> CanBeCall(JObject obj)
        {
            BaseResponse<object> br = new BaseResponse<object>();
            if (null == obj)
            {
                br.Meta = new Meta
                {
                    ErrorCode = ((int)ErrorCode.InvalidParameter).ToString(),
                    ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.InvalidParameter)
                };
                return br;
            }

            dynamic json = obj;
            Meta meta = new Meta
            {
                ErrorCode = ((int)ErrorCode.Success).ToString(),
                ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success)
            };
            try
            {
                string Token = json.Token?.ToString();
                if (string.IsNullOrWhiteSpace(Token))
                {
                    meta.ErrorCode = ((int)ErrorCode.InvalidParameterToken).ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.InvalidParameterToken);
                    br.Meta = meta;
                    return br;
                }

                //账号是否有效
                var token = new Helper().VerifyToken(Token, ref meta);
                if (null == token)
                {
                    br.Meta = meta;
                    return br;
                }

                string IsCanBeCall = json.IsCanBeCall?.ToString();
                // A missing or empty flag is rejected rather than defaulting to false.
                if (string.IsNullOrEmpty(IsCanBeCall))
                {
                    meta.ErrorCode = ((int)ErrorCode.InvalidParameter).ToString();
                    meta.ErrorMsg = string.Format("{0}不能为空。", "IsCanBeCall");
                    br.Meta = meta;
                    return br;
                }

                // Only "true" or "1" in any letter case mean true; any other value, such as "yes"
                // or "0", sets the flag to false.
                bool isCanBeCall = IsCanBeCall.ToLower() == "true" || IsCanBeCall.ToLower() == "1";

                var AfterSalesBrand = Ioc.Kernel.Get<IMerchantRepository>().First(x => !x.IsDelete && x.UserId == token.UserId);
                if (null == AfterSalesBrand)
                {
                    meta.ErrorCode = ((int)ErrorCode.MerchantInfoEmpty).ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.MerchantInfoEmpty);
                    br.Meta = meta;
                    return br;
                }

                // The processor decides whether the change is allowed; its error code and message
                // are copied into Meta when it reports failure.
                var ar = Ioc.Kernel.Get<BeCallProcessor>().CanBeCall(AfterSalesBrand, isCanBeCall);
                //可否可以回访
                if (!ar.IsSuccess)
                {
                    meta.ErrorCode = ar.ErrorCode.GetHashCode().ToString();
                    meta.ErrorMsg = ar.Message;
                    br.Meta = meta;
                    return br;
                }
            }
            catch (Exception e)
            {
                LoggerHelper.Error(e.Message, e);
                // As in GetCallRecord, any exception collapses to the generic Error code after
                // being logged.
                meta.ErrorCode = ((int)ErrorCode.Error).ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Error);
            }
            br.Meta = meta;
            return br;
        }

    }

}
