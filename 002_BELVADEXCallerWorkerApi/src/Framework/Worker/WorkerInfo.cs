/*
 * Shared helpers for the WorkerInfo partial class. GetWorker resolves the request Token to a
 * non-deleted worker, and SetMeta writes an error code and message into the response meta.
 */
using DomainModel.Enum;
using DomainModel.Repository;
using Ninject;
using WebApiCommon;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Framework.Common;

namespace BELVADEX.Caller.WorkerApi.Framework.Worker
{
    /// <summary>
    /// 工人专区：师傅自己的账号、资料、认证与钱包（无状态，控制器共用一个实例）
    /// </summary>
    public partial class WorkerInfo
    {
        /// <summary>
        /// 按请求中的 Token 取当前师傅；Token 无效或没有师傅时写入 meta 并返回 null
        /// </summary>
        private DomainModel.Aggregate.Worker GetWorker(dynamic acceptform, ref Meta meta)
        {
            // VerifyToken fills meta itself when the token is rejected.
            IToken token = new Helper().VerifyToken(acceptform.Token?.ToString(), ref meta);
            if (token == null)
            {
                return null;
            }
            // Deleted workers are treated as missing.
            var worker = Ioc.Kernel.Get<IWorkerRepository>().First(a => a.UserId == token.UserId && !a.IsDelete);
            if (worker == null)
            {
                SetMeta(ref meta, ErrorCode.Error_Get_WorkerIsNotExist);
            }
            return worker;
        }

        private static void SetMeta(ref Meta meta, ErrorCode errorCode, string message = null)
        {
            // The enum's numeric value is stored as a string.
            meta.ErrorCode = ((int)errorCode).ToString();
            // Without an explicit message, the enum member's description is used.
            meta.ErrorMsg = message ?? errorCode.GetDescriptionFromEnumValue();
        }
    }
}
