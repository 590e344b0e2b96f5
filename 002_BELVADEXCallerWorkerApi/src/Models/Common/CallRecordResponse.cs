/*
 * Turns call log entries into string rows for the call record list, adding the caller's nickname
 * and avatar. Each mCallRecord resolves the client repository from the Ninject kernel and looks up
 * the caller itself, so building n records makes n lookups. CallCount and Rank on the wrapper
 * aren't filled by any constructor here. ClientPhoto is a separate helper that gives an avatar
 * thumbnail URL or an empty string.
 */
using DomainModel.Contract;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using BELVADEX.Caller.Framework.Log;
using BELVADEX.Caller.Framework.Utils;
using DomainModel.Aggregate;
using DomainModel.Repository;
using BELVADEX.Caller.DI;
using Ninject;
using DomainModel.Enum;
using WebApiCommon;

namespace BELVADEX.Caller.WorkerApi.Models.Common
{
    public class CallRecordResponse
    {
        public CallRecordResponse()
        {
            CallRecordList = new List<mCallRecord>();
        }
        public string CallCount { get; set; }
        public string Rank { get; set; }
        public List<mCallRecord> CallRecordList { get; set; }
    }
    public class mCallRecord
    {
        public mCallRecord(ICallLog callLog)
        {
            Id = callLog.Id.ToString();
            IClient client = Ioc.Kernel.Get<IClientRepository>().First(x=>x.Id==callLog.ClientUserId) ;//获取呼叫者头像和昵称信息
            // The placeholder name stays when no client is found or the nickname is null or empty.
            // Photo stays null unless the client has a portrait with a non-blank name.
            Name = "匿名";
            if (client != null)
            {
                if (client.HeadPortrait != null)
                {
                    if (!string.IsNullOrWhiteSpace(client.HeadPortrait.Name))
                    {
                        // Uses the other-picture thumbnail path, unlike ClientPhoto, which uses
                        // the 1x1 head thumbnail path.
                        Photo = PicturePath.ThumbnailOtherPicturePath + client.HeadPortrait.Name;
                    }
                }
                if (!string.IsNullOrEmpty(client.NickName))
                    Name = client.NickName;
            }
            ClientUserId = callLog.ClientUserId.ToString();
            PhoneNumber = callLog.ClientPhoneNumber;
            Date=callLog.Date.ConvertDateTime() ;
            PutThrough = callLog.PutThrough ? "1" : "0";
            CallDuration = callLog.CallDuration.ToString();
        }
        public string Id { get; set; }
        public string Photo { get; set; }
        public string ClientUserId { get; set; }
        public string Name { get; set; }
        public string PhoneNumber { get; set; }
        public string Date { get; set; }
        public string PutThrough { get; set; }
        public string CallDuration { get; set; }
    }

    public class ClientPhoto
    {
        private IPicture _picture;
        public ClientPhoto(IPicture picture)
        {
            if (picture != null)
            {
                _picture = picture;
                if (!string.IsNullOrWhiteSpace(picture.Name))
                {
                    Pic = PicturePath.HeadThumbnailPicturePath1x1 + picture.Name;
                }
            }
            else
            {
                // A null picture gives an empty string, but a picture with a blank name leaves Pic
                // null.
                Pic = "";
            }
        }
        public ClientPhoto()
        {
            Pic = "";
        }
        public string Pic { get; set; }
    }
}
