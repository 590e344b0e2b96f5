/****************************************************
 订单商品服务信息
****************************************************/
using System.Collections.Generic;

namespace BELVADEX.Caller.WorkerApi.Models.Merchants.Orders
{
    /// <summary>
    /// 订单服务信息
    /// </summary>
    public class OrderService
    {
        /// <summary>
        /// 服务项目Id
        /// </summary>
        public string ServiceId { get; set; }

        /// <summary>
        /// 服务项目名称
        /// </summary>
        public string ServiceName { get; set; }

        /// <summary>
        /// 描述内容
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// 图片
        /// </summary>
        public List<Picture> Pictures { get; set; }

        /// <summary>
        ///  服务价格（具体的商品价格等）
        /// </summary>
        public string Price { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public int Quantity { get; set; }

        /// <summary>
        /// 增项
        /// </summary>
        public List<OrderDetail> OrderDetail { get; set; }
    }

    /// <summary>
    /// 图片
    /// </summary>
    public class Picture
    {
        /// <summary>
        /// 图片Id
        /// </summary>
        public string PictureId { get; set; }

        /// <summary>
        /// 小图
        /// </summary>
        public string SmallPIc { get; set; }

        /// <summary>
        /// 原图
        /// </summary>
        public string HqPic { get; set; }
    }
}
