/*
 * Describes one ordered service with its pictures. This Picture spells its thumbnail property
 * SmallPIc and is a different type from the evaluation Picture.
 */
using System.Collections.Generic;
using System.Web;

namespace BELVADEX.Caller.WorkerApi.Models.Order
{
    public class OrderService
    {
        public string ServiceId { get; set; }
        public string ServiceName { get; set; }
        public string Content { get; set; }
        public List<Picture> Pictures { get; set; }
        public string Price { get; set; }
    }

    public class Picture
     {
        public string PictureId { get; set; }
        public string SmallPIc { get; set; }
        public string HqPic { get; set; }
    }
}
