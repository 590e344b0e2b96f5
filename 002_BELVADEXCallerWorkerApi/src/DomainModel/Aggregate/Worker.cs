/*
 * Declares the core of the Worker entity, which is split across several partial declarations. This
 * part holds its identity and link to the User account, contact and emergency details, location,
 * push device, and two picture lists. LifePicture and WorkPicture rows point back to a worker by
 * WorkerId and store a picture name. A new Worker has UserType Worker and empty picture lists.
 */
using System.Collections.Generic;
using DomainModel.Enum;

namespace DomainModel.Aggregate
{
    /// <summary>
    /// 师傅
    /// </summary>
    public partial class Worker
    {
        public int Id { get; set; }

        public int UserId { get; set; }

        public User User { get; set; }

        public UserType UserType { get; set; } = UserType.Worker;

        public string Name { get; set; }

        public string PhoneNumber { get; set; }

        public bool IsDelete { get; set; }

        /// <summary>所属商户（商户骑士）</summary>
        public int? MerchantId { get; set; }

        /// <summary>是否接单</summary>
        public bool AllowAcceptOrder { get; set; }

        /// <summary>是否开启呼叫</summary>
        public bool CanCall { get; set; }

        /// <summary>头像文件名</summary>
        public string HeadPortrait { get; set; }

        public string Location { get; set; }

        public string DetailedAddress { get; set; }

        /// <summary>
        /// Latitude and Longitude are strings, so any distance or map use must parse them and cope
        /// with null or empty values.
        /// </summary>
        public string Latitude { get; set; }

        public string Longitude { get; set; }

        /// <summary>从业年限</summary>
        public int WorkLife { get; set; }

        public string EmergencyContact { get; set; }

        public string EmergencyNum { get; set; }

        /// <summary>是否开启手机效验</summary>
        public bool ContactGuaranteed { get; set; }

        /// <summary>推送设备</summary>
        public string PushDeviceId { get; set; }

        /// <summary>
        /// A plain int, unlike the enum-typed DeviceType on MobileDevice, so its values are not
        /// checked against any enum.
        /// </summary>
        public int PushDeviceType { get; set; }

        public List<LifePicture> LifePictures { get; set; } = new List<LifePicture>();

        public List<WorkPicture> WorkPictures { get; set; } = new List<WorkPicture>();
    }

    /// <summary>
    /// 生活照
    /// </summary>
    public class LifePicture
    {
        public int Id { get; set; }

        public int WorkerId { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// 作品照
    /// </summary>
    public class WorkPicture
    {
        public int Id { get; set; }

        public int WorkerId { get; set; }

        public string Name { get; set; }
    }
}
