/*
 * Two plain data shapes: a status and amount as strings, and a picture name.
 */
using System.Web;

namespace BELVADEX.Caller.WorkerApi.Models.Order
{
    public class RefoundResponse
    {
        public string Status { get; set; }
        public string Money { get; set; }

    }
    public class OrderPicture
    {
        public string PictureName { get; set; }
    }
}
