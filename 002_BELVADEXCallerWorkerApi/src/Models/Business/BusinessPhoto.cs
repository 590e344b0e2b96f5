/*
 * Holds one picture's thumbnail and full-size URLs, built by prefixing the picture name with the
 * other-picture thumbnail and full-size paths. Both stay null when the name is null, empty or
 * whitespace.
 */
using DomainModel.Aggregate;
using DomainModel.Contract;
using System.Web;
using WebApiCommon;

namespace BELVADEX.Caller.WorkerApi.Models.Business
{
    public class BusinessPhoto
    {
        public BusinessPhoto()
        { }

        public BusinessPhoto(IPicture picture)
        {
            if (!string.IsNullOrWhiteSpace(picture.Name))
            {
                SmallPic = PicturePath.ThumbnailOtherPicturePath + picture.Name;
                HqPic = PicturePath.OtherPicturePath + picture.Name;
            }
        }

        public string SmallPic { get; set; }
        public string HqPic { get; set; }

    }
}
