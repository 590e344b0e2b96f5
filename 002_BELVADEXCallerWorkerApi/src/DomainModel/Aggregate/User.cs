/*
 * Defines the login account and its device record. User links to at most one MobileDevice through
 * the nullable MobileDeviceId, and RecommendUserId can name another user by id.
 */
using System;
using System.ComponentModel.DataAnnotations;
using BELVADEX.Caller.Framework.BasicEnum;
using DomainModel.Enum;

namespace DomainModel.Aggregate
{
    /// <summary>
    /// 用户（登录账号）
    /// </summary>
    public partial class User
    {
        /// <summary>
        /// Key marks UserId as the entity's primary key for mappers that read data annotations.
        /// </summary>
        [Key]
        public int UserId { get; set; }

        public UserType UserType { get; set; }

        /// <summary>登录名（手机号）</summary>
        public string LoginName { get; set; }

        public string Password { get; set; }

        public string Name { get; set; }

        public DateTime CreateTime { get; set; }

        /// <summary>推荐人</summary>
        public int? RecommendUserId { get; set; }

        public int? MobileDeviceId { get; set; }

        public MobileDevice MobileDevice { get; set; }
    }

    /// <summary>
    /// 登录设备
    /// </summary>
    public partial class MobileDevice
    {
        public int Id { get; set; }

        public string DeviceId { get; set; }

        /// <summary>
        /// Nullable, so a device record can exist with no type set.
        /// </summary>
        public DeviceTypeEnum? DeviceType { get; set; }
    }
}
