/*
 * Offers POST actions to count messages, count unread ones, change a message state and delete
 * messages, all delegated to one shared WorkerMessage instance. Each action casts the JSON body to
 * dynamic and creates a Meta that the call may update by reference. It then returns that Meta in a
 * BaseResponse, and only the two count actions also return a body.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using WebApiCommon;
using BELVADEX.Caller.WorkerApi.Framework.Worker;
using BELVADEX.Caller.WorkerApi.Models.Common;

namespace BELVADEX.Caller.WorkerApi.Controllers.v1
{
    /// <summary>
    /// 消息相关操作
    /// </summary>
    public class WorkerMessageController : ApiController
    {
        /// <summary>
        /// Static, so every request uses the same WorkerMessage instance.
        /// </summary>
        private static readonly WorkerMessage Workermessage = new WorkerMessage();
        /// <summary>
        /// 消息总数统计，无未读
        /// </summary>
        [HttpPost]
        public BaseResponse<MessageResponse> Count(JObject obj)
        {
            var body = (dynamic) obj;
            // Passed by ref, so WorkerMessage can set or replace the status returned below.
            var meta = new Meta();
            MessageResponse messageResult = Workermessage.Count(body, ref meta);
            return new BaseResponse<MessageResponse> {Meta = meta, Body = messageResult};
        }

        /// <summary>
        /// 查询未读消息总数
        /// </summary>
        [HttpPost]
        public BaseResponse<UnreadResponse> UnreadCount(JObject obj)
        {
            var unreadResponse = new UnreadResponse();
            var body = (dynamic)obj;
            var meta = new Meta();
            // The unread count is converted to text, so a count of 5 is sent as "5".
            unreadResponse.UnreadTotal = Workermessage.UnreadCount(body, ref meta).ToString();
            return new BaseResponse<UnreadResponse> { Meta = meta, Body = unreadResponse };
        }

        /// <summary>
        /// 状态变更
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<object> SetState(JObject obj)
        {
            var body = (dynamic) obj;
            var meta = new Meta();
            bool setresult = Workermessage.SetState(body, ref meta);
            // SetState and Del report their outcome only through Meta; Body stays null.
            return new BaseResponse<object> { Meta = meta, Body = null };
        }

        /// <summary>
        /// 删除消息
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<object> Del(JObject obj)
        {
            var body = (dynamic)obj;
            var meta = new Meta();
            bool setresult = Workermessage.Del(body, ref meta);
            return new BaseResponse<object> { Meta = meta, Body = null };
        }
    }
}
