/*
 * Models for a worker's profile page, the worker's public card, and a referral QR code.
 * WorkerInfoResponse wraps an mWorker together with the greeting, address, location, pictures and
 * a free-form top-up configuration. mWorker can be filled from a query WorkerInfo. That
 * constructor turns picture file names into full paths, turns flags into "1" or "0", and turns
 * counts into strings. Every value in mWorker is a string or a list of strings.
 */
using System.Collections.Generic;
using System.Linq;
using WebApiCommon;

namespace BELVADEX.Caller.WorkerApi.Models.Worker
{
    /// <summary>
    /// 师傅信息
    /// </summary>
    public class WorkerInfoResponse
    {
        /// <summary>师傅公开信息</summary>
        public mWorker Worker { get; set; }

        /// <summary>问候语</summary>
        public string DescribeResponse { get; set; }

        public string DetailedAddress { get; set; }

        public string Latitude { get; set; }

        public string Location { get; set; }

        public string Longitude { get; set; }

        public string UserName { get; set; }

        public string UserPhoto { get; set; }

        /// <summary>充值列表</summary>
        public object PayConfigResponse { get; set; }

        /// <summary>是否开启手机效验</summary>
        public string ContactGuaranteed { get; set; }

        public List<string> LifePictures { get; set; }

        public List<string> WorkPictures { get; set; }

        /// <summary>从业年限</summary>
        public string WorkLife { get; set; }
    }

    /// <summary>
    /// 师傅公开信息
    /// </summary>
    public class mWorker
    {
        public mWorker()
        {
        }

        public mWorker(Queries.WorkerInfo workerInfo)
        {
            // With a null source, every property stays null instead of throwing.
            if (workerInfo == null)
                return;
            Id = workerInfo.Id.ToString();
            Name = workerInfo.Name;
            PhoneNumber = workerInfo.PhoneNumber;
            // With no portrait the result is an empty string; otherwise the square head-picture
            // path is prefixed, so "h.jpg" becomes HeadPicturePathFor1x1 + "h.jpg".
            HqPic = string.IsNullOrEmpty(workerInfo.HeadPortrait) ? string.Empty : PicturePath.HeadPicturePathFor1x1 + workerInfo.HeadPortrait;
            Location = workerInfo.Location;
            Latitude = workerInfo.Latitude;
            Longitude = workerInfo.Longitude;
            WorkLife = workerInfo.WorkLife.ToString();
            // Bool flags are sent as "1" or "0"; IsAccept, IsFavorite and IsPraise follow the same
            // rule.
            IsCall = workerInfo.CanCall ? "1" : "0";
            IsAccept = workerInfo.AllowAcceptOrder ? "1" : "0";
            // Each file name is prefixed with OtherPicturePath. Both picture lists must be
            // non-null here, because Select is called on them directly.
            LifePictures = workerInfo.LifePictures.Select(p => PicturePath.OtherPicturePath + p).ToList();
            WorkPictures = workerInfo.WorkPictures.Select(p => PicturePath.OtherPicturePath + p).ToList();
            // Counts go out as strings, for example 5 becomes "5".
            FavoriteCount = workerInfo.FavoriteCount.ToString();
            IsFavorite = workerInfo.IsFavorite ? "1" : "0";
            PraiseCount = workerInfo.PraiseCount.ToString();
            IsPraise = workerInfo.IsPraise ? "1" : "0";
        }

        public string Id { get; set; }

        public string Name { get; set; }

        public string PhoneNumber { get; set; }

        public string HqPic { get; set; }

        public string Location { get; set; }

        public string Latitude { get; set; }

        public string Longitude { get; set; }

        public string WorkLife { get; set; }

        public string IsCall { get; set; }

        /// <summary>是否接单</summary>
        public string IsAccept { get; set; }

        public List<string> LifePictures { get; set; }

        public List<string> WorkPictures { get; set; }

        public string FavoriteCount { get; set; }

        /// <summary>是否已收藏</summary>
        public string IsFavorite { get; set; }

        public string PraiseCount { get; set; }

        /// <summary>是否已点赞</summary>
        public string IsPraise { get; set; }
    }

    /// <summary>
    /// 推荐二维码
    /// </summary>
    public class QRCodeResponse
    {
        public string Url { get; set; }
    }
}
