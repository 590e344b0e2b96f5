/*
 * Flips two per-worker switches, accepting orders and placing calls, after verifying a token
 * carried on a dynamic request object. Each toggle finds the worker whose UserId matches the token
 * and asks WorkerProcessor to set the opposite state. It returns the new state as "1" (on) or "0"
 * (off) and fills the caller's Meta with a status code and message. GetWorkerInfo returns an empty
 * response and never uses its id.
 */
using DomainModel.Enum;
using DomainModel.Repository;
using DomainModel.Service;
using Ninject;
using System.Linq;
using System.Web;
using WebApiCommon;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.Exceptions;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.WorkerApi.Models.Worker;

namespace BELVADEX.Caller.WorkerApi.Framework.Worker
{
    public class Worker
    {
        public WorkerInfoResponse GetWorkerInfo(int id)
        {
            return new WorkerInfoResponse();
        }

        public string StartOrSuspendAccept(dynamic obj, ref Meta meta)
        {
            IToken token = null;
            // Token is read as a dynamic member, and ?. passes null to VerifyToken when it is
            // absent.
            token = new Helper().VerifyToken(obj.Token?.ToString(), ref meta);
            if (token == null)
            {
                meta.ErrorCode = ErrorCode.APIToken无效.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.APIToken无效.GetDescriptionFromEnumValue();
                // This "0" is the same value returned for "now off", so callers must check
                // meta.ErrorCode to tell an invalid token from a successful toggle.
                return "0";
            }
            string flag = string.Empty;

            var worker = Ioc.Kernel.Get<IWorkerRepository>().First(t => t.UserId == token.UserId);
            // For example, AllowAcceptOrder true leads to NotAllowAcceptOrder and a result of "0";
            // false leads to AllowAcceptOrder and "1".
            if (worker.AllowAcceptOrder)
            {
                Ioc.Kernel.Get<WorkerProcessor>().NotAllowAcceptOrder(worker);
                flag = "0";
            }
            else
            {
                Ioc.Kernel.Get<WorkerProcessor>().AllowAcceptOrder(worker);
                flag = "1";
            }

            meta.ErrorCode = ErrorCode.正确.GetHashCode().ToString();
            meta.ErrorMsg = ErrorCode.正确.GetDescriptionFromEnumValue();
            return flag;
        }

        public string IsCall(dynamic obj, ref Meta meta)
        {
            IToken token = null;
            token = new Helper().VerifyToken(obj.Token?.ToString(), ref meta);
            if (token == null)
            {
                meta.ErrorCode = ErrorCode.APIToken无效.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.APIToken无效.GetDescriptionFromEnumValue();
                return "0";
            }
            string flag = string.Empty;

            var worker = Ioc.Kernel.Get<IWorkerRepository>().First(t => t.UserId == token.UserId);
            // Same toggle pattern as StartOrSuspendAccept, applied to CanCall through NotAllowCall
            // and AllowCall.
            if (worker.CanCall)
            {
                Ioc.Kernel.Get<WorkerProcessor>().NotAllowCall(worker);
                flag = "0";
            }
            else
            {
                Ioc.Kernel.Get<WorkerProcessor>().AllowCall(worker);
                flag = "1";
            }

            meta.ErrorCode = ErrorCode.正确.GetHashCode().ToString();
            meta.ErrorMsg = ErrorCode.正确.GetDescriptionFromEnumValue();
            return flag;
        }

    }
}
