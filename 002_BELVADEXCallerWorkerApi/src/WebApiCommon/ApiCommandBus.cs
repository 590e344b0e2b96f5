/*
 * Routes named commands to handlers. ExecuteAsync looks the name up in a fixed table, creates an
 * ApiCommand, lets the caller fill its token, order number and reason, and returns the handler's
 * task. An unknown name gets an OperationFailed response and fill is never called.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.Framework.Utils;
using DomainModel.Enum;

namespace WebApiCommon
{
    /// <summary>
    /// 接口命令：执行者的令牌和命令的参数
    /// </summary>
    public interface IApiCommand
    {
        AccountToken token { get; set; }

        /// <summary>订单号</summary>
        string order_no { get; set; }

        /// <summary>原因（审核意见）</summary>
        string reason { get; set; }
    }

    /// <summary>
    /// 接口命令总线：按命令名找到处理者执行
    /// </summary>
    public class ApiCommandBus
    {
        /// <summary>
        /// Exactly two names are registered, and the lookup uses the dictionary's default comparer,
        /// so names are matched case-sensitively.
        /// </summary>
        private static readonly Dictionary<string, Func<IApiCommand, Task<BaseResponse<object>>>> handlers = new Dictionary<string, Func<IApiCommand, Task<BaseResponse<object>>>>
        {
            { "Merchant_Refund_Reject", MerchantRefundCommands.RejectAsync },
            { "Merchant_Refund_Agree", MerchantRefundCommands.AgreeAsync },
        };

        public Task<BaseResponse<object>> ExecuteAsync(string name, Action<IApiCommand> fill)
        {
            if (!handlers.TryGetValue(name, out var handler))
            {
                var response = new BaseResponse<object>();
                response.Meta.ErrorCode = ((int)ErrorCode.OperationFailed).ToString();
                response.Meta.ErrorMsg = "未知的命令：" + name;
                return Task.FromResult(response);
            }
            var command = new ApiCommand();
            // Fill runs only after the name is found, just before the handler.
            fill(command);
            return handler(command);
        }

        private class ApiCommand : IApiCommand
        {
            public AccountToken token { get; set; }

            public string order_no { get; set; }

            public string reason { get; set; }
        }
    }
}
