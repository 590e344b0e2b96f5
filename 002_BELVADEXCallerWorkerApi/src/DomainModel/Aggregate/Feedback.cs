/*
 * Stores one piece of user feedback with its text and creation date.
 */
using System;
using BELVADEX.Caller.Framework.BasicEnum;

namespace DomainModel.Aggregate
{
    /// <summary>
    /// 意见反馈
    /// </summary>
    public partial class Feedback
    {
        public int Id { get; set; }

        public string Content { get; set; }

        /// <summary>反馈人（匿名时为空）</summary>
        public int? UserId { get; set; }

        /// <summary>
        /// Nullable like UserId, so anonymous feedback leaves both empty.
        /// </summary>
        public UserTypeEnum? UserType { get; set; }

        public DateTime CreateDate { get; set; }
    }
}
