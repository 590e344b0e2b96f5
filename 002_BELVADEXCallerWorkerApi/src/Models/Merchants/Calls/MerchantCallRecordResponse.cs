/****************************************************
 商户通话记录响应信息
****************************************************/
using DomainModel.Aggregate;
using DomainModel.Contract;
using DomainModel.Repository;
using Ninject;
using System.Collections.Generic;
using System.Linq;
using WebApiCommon;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.DI;

namespace BELVADEX.Caller.WorkerApi.Models.Merchants.Calls
{
    /// <summary>
    /// 商户通话记录
    /// </summary>
    public class MerchantCallRecordResponse
    {
        public MerchantCallRecordResponse()
        {
            // Starts the list empty so callers can add records without checking for null.
            CallRecordList = new List<MerchantCallRecord>();
        }

        /// <summary>
        /// 通话次数
        /// </summary>
        public string CallCount { get; set; }
        /// <summary>
        /// 排名
        /// </summary>
        public string Rank { get; set; }
        /// <summary>
        /// 通话记录列表
        /// </summary>
        public List<MerchantCallRecord> CallRecordList { get; set; }
    }

    /// <summary>
    /// 商户通话记录
    /// </summary>
    public class MerchantCallRecord
    {
        /// <summary>
        /// 通话记录Id
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 头像
        /// </summary>
        public string Photo { get; set; }
        /// <summary>
        /// 客户信息Id
        /// </summary>
        public string ClientUserId { get; set; }
        /// <summary>
        /// 名字
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 用户电话
        /// </summary>
        public string PhoneNumber { get; set; }
        /// <summary>
        /// 通话日期
        /// </summary>
        public string Date { get; set; }
        /// <summary>
        /// 是否联通
        /// </summary>
        public string PutThrough { get; set; }
        /// <summary>
        /// 通话时长
        /// </summary>
        public string CallDuration { get; set; }
        /// <summary>
        /// Turns a call log into display strings, using the client record for name and photo. A
        /// null log returns at once and leaves every property null.
        /// </summary>
        public MerchantCallRecord(ICallLog callLog)
        {
            if (callLog == null) return;

            Id = callLog.Id.ToString();

            // Runs one repository query for each record built, so mapping a list of logs costs one
            // client lookup per log.
            var client = Ioc.Kernel.Get<IClientRepository>().First(x => x.Id == callLog.ClientUserId);
            // The fixed placeholder name stays when no client matches or when the client's
            // nickname is null or empty.
            Name = "匿名";
            if (client != null)
            {
                if (client.HeadPortrait != null)
                {
                    if (!string.IsNullOrWhiteSpace(client.HeadPortrait.Name))
                    {
                        // Photo is set only when the client has a head portrait whose name is not
                        // blank. It is the thumbnail path prefix followed by that name; otherwise
                        // Photo stays null.
                        Photo = PicturePath.ThumbnailOtherPicturePath + client.HeadPortrait.Name;
                    }
                }

                if (!string.IsNullOrEmpty(client.NickName))
                    Name = client.NickName;
            }

            ClientUserId = callLog.ClientUserId.ToString();
            PhoneNumber = callLog.ClientPhoneNumber;
            Date = Utility.ConvertDateTime(callLog.Date);
            // Booleans go out as strings, so a connected call gives "1" and an unconnected one
            // gives "0".
            PutThrough = callLog.PutThrough ? "1" : "0";
            CallDuration = callLog.CallDuration.ToString();
        }
    }
}
