/*
 * Turns stored picture names into thumbnail and full-size path pairs for API responses, with
 * WorkerPhotoInfo mapping a list and WorkerPhoto handling one picture.
 */
using DomainModel.Aggregate;
using DomainModel.Contract;
using System.Collections.Generic;
using System.Web;

namespace BELVADEX.Caller.WorkerApi.Models.Merchants
{
    public class WorkerPhotoInfo
    {
        public WorkerPhotoInfo(List<WorkerPicture> pictures)
        {
            // A null input leaves Pictures null rather than an empty list.
            if (pictures != null)
            {
                Pictures = new List<WorkerPhoto>();
                foreach (var picture in pictures)
                {
                    Pictures.Add(new WorkerPhoto(picture));
                }
            }
        }

        public List<WorkerPhoto> Pictures { get; set; }

    }
    public class WorkerPhoto
    {
        public WorkerPhoto(IPicture picture)
        {
            if (picture != null)
            {
                // A null picture or a blank name leaves both paths null, yet the entry is still
                // added to the list by WorkerPhotoInfo.
                if (!string.IsNullOrWhiteSpace(picture.Name))
                {
                    SmallPic = WebApiCommon.PicturePath.ThumbnailOtherPicturePath + picture.Name;
                    HqPic = WebApiCommon.PicturePath.OtherPicturePath + picture.Name;
                }
            }
        }
        public string SmallPic { get; set; }
        public string HqPic { get; set; }
    }
}
