/*
 * Stores and deletes share records, and stores page visit records. A share record whose Share is
 * null, or a visit whose ShareRecord is null, is skipped.
 */
using System.Collections.Generic;
using DomainModel.Aggregate.ShareAggregate;
using DomainModel.Repository;

namespace DomainModel.Service
{
    /// <summary>
    /// 分享
    /// </summary>
    public class ShareProcessor
    {
        private readonly IShareRecordRepository shareRecordRepository;
        private readonly IPageRecordRepository pageRecordRepository;

        public ShareProcessor(IShareRecordRepository shareRecordRepository, IPageRecordRepository pageRecordRepository)
        {
            this.shareRecordRepository = shareRecordRepository;
            this.pageRecordRepository = pageRecordRepository;
        }

        /// <summary>
        /// 添加师傅分享记录（分享内容不存在时不记录）
        /// </summary>
        public void AddWorkerShareRecord(ShareRecord record)
        {
            // A record without its Share is dropped silently, and the caller gets no signal.
            if (record.Share == null)
                return;
            shareRecordRepository.Add(record);
        }

        /// <summary>
        /// 删除分享记录
        /// </summary>
        public void DelShareRecord(List<ShareRecord> records)
        {
            // Deletes one record at a time in list order; a null list throws when enumerated.
            foreach (var record in records)
                shareRecordRepository.Delete(record);
        }

        /// <summary>
        /// 添加分享页访问记录（分享记录不存在时不记录）
        /// </summary>
        public void AddPageRecord(PageRecord page)
        {
            // A visit without a loaded ShareRecord is not stored.
            if (page.ShareRecord == null)
                return;
            pageRecordRepository.Add(page);
        }
    }
}
