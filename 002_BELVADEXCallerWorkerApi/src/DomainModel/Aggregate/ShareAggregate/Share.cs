/*
 * Records shares and visits: a ShareRecord says who shared which Share, and each PageRecord logs
 * one visit to a shared page with its IP and device. Both record types have a protected
 * parameterless constructor and a public one that stamps CreateTime with local time.
 */
using System;

namespace DomainModel.Aggregate.ShareAggregate
{
    /// <summary>
    /// 分享内容
    /// </summary>
    public class Share
    {
        public int Id { get; set; }

        public string Title { get; set; }
    }

    /// <summary>
    /// 分享记录
    /// </summary>
    public class ShareRecord
    {
        protected ShareRecord()
        {
        }

        /// <summary>
        /// 师傅分享
        /// </summary>
        public ShareRecord(Worker worker, Share share)
        {
            Ownerid = worker.UserId;
            // OwnerType is stored as an int, so the enum value is cast on write. This constructor
            // only ever creates worker shares.
            OwnerType = (int)DomainModel.Enum.OwnerType.workerShare;
            Share = share;
            CreateTime = DateTime.Now;
        }

        public int Id { get; set; }

        /// <summary>分享人（用户Id）</summary>
        public int Ownerid { get; set; }

        public int OwnerType { get; set; }

        public int? ShareId { get; set; }

        public Share Share { get; set; }

        public DateTime CreateTime { get; set; }
    }

    /// <summary>
    /// 分享页访问记录
    /// </summary>
    public class PageRecord
    {
        protected PageRecord()
        {
        }

        public PageRecord(ShareRecord shareRecord, string ip, string device)
        {
            // The visit is linked through the navigation property; ShareRecordId is not set here.
            ShareRecord = shareRecord;
            Ip = ip;
            Device = device;
            CreateTime = DateTime.Now;
        }

        public int Id { get; set; }

        public int? ShareRecordId { get; set; }

        public ShareRecord ShareRecord { get; set; }

        public string Ip { get; set; }

        public string Device { get; set; }

        public DateTime CreateTime { get; set; }
    }
}
