/*
 * Turns domain evaluations into string-based list entries with text, score, date and picture URLs.
 * EvaluationListResponse maps each item in order through Evaluation, which maps its pictures
 * through Picture. Reply and AdditionalEvaluation have their own mapping constructors, but
 * Evaluation doesn't call them. Count, ClientPic, Reply and AdditionalEvaluation stay null unless
 * set after construction.
 */
using DomainModel.Aggregate.EvaluationAggregate;
using System;
using System.Collections.Generic;
using System.Web;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Models.Merchants;

namespace BELVADEX.Caller.WorkerApi.Models.Evaluation
{
    public class EvaluationListResponse
    {
        /// <summary>
        /// The local Evaluation class hides the domain type of the same name, so the domain type is
        /// written fully qualified. A null list makes the foreach throw.
        /// </summary>
        public EvaluationListResponse(IList<DomainModel.Aggregate.EvaluationAggregate.Evaluation> list)
        {
            EvaluationList = new List<Evaluation>();
            foreach (DomainModel.Aggregate.EvaluationAggregate.Evaluation item in list)
            {
                EvaluationList.Add(new Evaluation(item));
            }
        }
        public List<Evaluation> EvaluationList { get; set; }
        public string Count { get; set; }
    }
    public class Evaluation
    {
        public Evaluation(DomainModel.Aggregate.EvaluationAggregate.Evaluation evaluation)
        {
            ClientName = evaluation.ClientName;
            Score = evaluation.CommentStar.Score.ToString();
            Date = evaluation.CreateTime.ConvertDateTime();
            Content = evaluation.Content;
            // Pictures is an empty list when the evaluation has none, never null.
            Pictures = new List<Picture>();
            if (evaluation.Pictures != null)
            {
                foreach (EvaluationPicture item in evaluation.Pictures)
                {
                    Pictures.Add(new Picture(item));
                }
            }
        }
        public string ClientName { get; set; }
        public string ClientPic { get; set; }
        public string Score { get; set; }
        public string Date { get; set; }
        public string Content { get; set; }
        public Reply Reply { get; set; }
        public AdditionalEvaluation AdditionalEvaluation { get; set; }

        public List<Picture> Pictures { get; set; }
    }
    public class Reply
    {
        public Reply(DomainModel.Aggregate.EvaluationAggregate.Reply reply)
        {
            Content = reply.Content;
            // CreateTime goes through Convert.ToDateTime before ConvertDateTime formats it.
            // AdditionalEvaluation does the same.
            Date = Convert.ToDateTime(reply.CreateTime).ConvertDateTime();
        }
        public string Content { get; set; }
        public string Date { get; set; }
    }
    public class AdditionalEvaluation
    {
        public AdditionalEvaluation(DomainModel.Aggregate.EvaluationAggregate.AdditionalEvaluation additionalEvaluation)
        {
            Content = additionalEvaluation.Content;
            Date = Convert.ToDateTime(additionalEvaluation.CreateTime).ConvertDateTime();
        }
        
        public string Content { get; set; }
        public string Date { get; set; }
    }
    public class Picture
    {
        public Picture (EvaluationPicture evaluationPicture)
        {
            PictureId = evaluationPicture.Id.ToString();
            // Both URLs use ServicePicturePath with the same name, so SmallPic and HqPic are
            // identical.
            SmallPic = WebApiCommon.PicturePath.ServicePicturePath + evaluationPicture.Name;
            HqPic = WebApiCommon.PicturePath.ServicePicturePath + evaluationPicture.Name;
        }
        public string PictureId { get; set; }
        public string SmallPic { get; set; }
        public string HqPic { get; set; }
    }
}
