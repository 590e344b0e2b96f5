/*
 * Two worker operations that read a token from a dynamic request form, verify it, find the worker
 * whose UserId matches the token, and report the outcome through the ref Meta error code and
 * message. GetCallRecord returns the worker's call count, a percentage rank and the worker's call
 * logs, newest first. CanBeCall parses an availability flag and passes it with the worker to a
 * BeCallProcessor taken from the Ninject kernel. Success is written to meta only on the final path
 * of each method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DomainModel.Aggregate;
using DomainModel.Enum;
using DomainModel.Service;
using Ninject;
using BELVADEX.Caller.DI;
using Models = BELVADEX.Caller.WorkerApi.Models.Common;
using BELVADEX.Caller.WorkerApi.Models.Common;
using BELVADEX.Caller.Framework.Utils;
using WebApiCommon;
using BELVADEX.Caller.Framework.Token;

namespace BELVADEX.Caller.WorkerApi.Framework.Common
{
    public class CallService
    {
        /// <summary>
        /// 通话记录
        /// </summary>
        public CallRecordResponse GetCallRecord(dynamic acceptform, ref Meta meta)
        {
            var tokenInfo = acceptform.Token?.ToString();

            if (string.IsNullOrEmpty(tokenInfo))
            {
                // A missing or empty token is reported as an expired token rather than as a
                // malformed request.
                meta.ErrorCode = ErrorCode.UTokenExpired.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.UTokenExpired);
                return null;
            }

            // VerifyToken gets meta by ref, so it may already hold an error before the check
            // below.
            IToken token = new Helper().VerifyToken(tokenInfo, ref meta);

            if (token == null)
            {
                // This overwrites whatever VerifyToken wrote with the expired-token code.
                meta.ErrorCode = ErrorCode.UTokenExpired.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.UTokenExpired);
                return null;
            }

            var worker = Ioc.Kernel.Get<DomainModel.Repository.IWorkerRepository>().First(x => x.UserId == token.UserId);

            if (worker == null)
            {
                meta.ErrorCode = ErrorCode.UIdExpired.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.UIdExpired);
                return null;
            }

            // Logs are matched on the worker's Id, not the token's UserId.
            var CallLogArray = Ioc.Kernel.Get<DomainModel.Repository.ICallLogRepository>().Find(x => x.OwnerId == worker.Id).OrderByDescending(x => x.Date).ToList();
            if (CallLogArray == null)
            {
                return null;
            }

            CallRecordResponse callRecordResponse = new CallRecordResponse();
            callRecordResponse.CallCount = worker.CallCount.ToString();
            // CalledTop is scaled to a percentage and truncated, so 0.456 becomes "45".
            callRecordResponse.Rank = ((int)(worker.CalledTop * 100)).ToString();
            callRecordResponse.CallRecordList = new List<mCallRecord>();
            foreach (var item in CallLogArray)
            {
                callRecordResponse.CallRecordList.Add(new mCallRecord(item));
            }
            meta.ErrorCode = ErrorCode.Success.GetHashCode().ToString();
            meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success);
            return callRecordResponse;
        }

        /// <summary>
        /// 是否可以接听或重新接听电话
        /// </summary>
        public bool CanBeCall(dynamic acceptform, ref Meta meta)
        {
            var tokenInfo = acceptform.Token.ToString();

            IToken token = new Helper().VerifyToken(tokenInfo, ref meta);

            // meta is left as VerifyToken set it.
            if (token == null)
            {
                return false;
            }

            var worker = Ioc.Kernel.Get<DomainModel.Repository.IWorkerRepository>().Find(x => x.UserId == token.UserId).FirstOrDefault();

            if (worker == null)
            {
                meta.ErrorCode = ErrorCode.UidExist.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.UidExist);
                return false;
            }

            string canBeCall = acceptform.IsCanBeCall?.ToString();
            if (string.IsNullOrEmpty(canBeCall))
            {
                // A missing flag returns false without setting meta.
                return false;
            }

            // The match ignores case, so "True" or "1" gives true and any other value, such as
            // "yes", gives false.
            var tempCanbecallVal = canBeCall.ToLower() == "true" || canBeCall.ToLower() == "1";

            BeCallProcessor bcReg = Ioc.Kernel.Get<BeCallProcessor>();
            bcReg.CanBeCall(worker, tempCanbecallVal);
            meta.ErrorCode = ErrorCode.Success.GetHashCode().ToString();
            meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success);
            return true;
        }
    }
}
