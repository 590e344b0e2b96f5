/*
 * Models ratings left on a provider. An Evaluation holds text, a star score and pictures, and
 * separate Reply and AdditionalEvaluation classes hold follow-up text.
 */
using System;
using System.Collections.Generic;
using DomainModel.Enum;

namespace DomainModel.Aggregate.EvaluationAggregate
{
    /// <summary>
    /// 评价
    /// </summary>
    public partial class Evaluation
    {
        public int Id { get; set; }

        /// <summary>被评价人（用户Id）</summary>
        public int OwnerId { get; set; }

        public EvaluationOwnerTypeEnum OwnerType { get; set; }

        public bool IsDelete { get; set; }

        public string ClientName { get; set; }

        public string Content { get; set; }

        public DateTime CreateTime { get; set; }

        /// <summary>
        /// Starts with a CommentStar, so Score can be set without creating one first.
        /// </summary>
        public CommentStar CommentStar { get; set; } = new CommentStar();

        public List<EvaluationPicture> Pictures { get; set; } = new List<EvaluationPicture>();
    }

    /// <summary>
    /// 评价星级
    /// </summary>
    public class CommentStar
    {
        public int Score { get; set; }
    }

    /// <summary>
    /// 评价图片
    /// </summary>
    public class EvaluationPicture
    {
        public int Id { get; set; }

        /// <summary>
        /// Ties each picture to its Evaluation by id.
        /// </summary>
        public int EvaluationId { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// 回复
    /// </summary>
    public class Reply
    {
        public string Content { get; set; }

        /// <summary>
        /// Reply and AdditionalEvaluation carry no id or owner field here, and their CreateTime is
        /// nullable.
        /// </summary>
        public DateTime? CreateTime { get; set; }
    }

    /// <summary>
    /// 追加评价
    /// </summary>
    public class AdditionalEvaluation
    {
        public string Content { get; set; }

        public DateTime? CreateTime { get; set; }
    }
}
