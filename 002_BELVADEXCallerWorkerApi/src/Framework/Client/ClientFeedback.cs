/****************************************************
 客户意见反馈
****************************************************/
using DomainModel.Aggregate;
using DomainModel.Enum;
using Ninject;
using System;
using System.Net.Http;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.Framework.Utils;
using DomainModel.Repository;
using WebApiCommon;
using BELVADEX.Caller.Framework.BasicEnum;
using BELVADEX.Caller.WorkerApi.Framework.Common;

namespace BELVADEX.Caller.WorkerApi.Framework.Client
{
    /// <summary>
    /// Stores customer feedback through the repository taken from the Ioc kernel.
    /// </summary>
    public class ClientFeedback
    {
        /// <summary>
        /// Reads Token and Content from the dynamic form, builds a Feedback, saves it and returns
        /// true on every path that reaches the end.
        /// </summary>
        public bool Index(dynamic acceptform, ref Meta meta)
        {
            // A null token does not stop the method: the feedback is still saved, just without
            // UserId and UserType.
            IToken token = new Helper().VerifyToken(acceptform.Token.ToString(), ref meta); //验签

            var feedback = new Feedback();

            feedback.Content = acceptform.Content.ToString();

            if (token != null)
            {
                feedback.UserId = token.UserId;
                feedback.UserType = UserTypeEnum.Consumer;
            }
            feedback.CreateDate = DateTime.Now;

            Ioc.Kernel.Get<IFeedbackRepository>().Add(feedback);

            // Whatever VerifyToken left in meta is overwritten here, so the caller always sees the
            // no-error code and its description.
            meta.ErrorCode = ErrorCode.None.GetHashCode().ToString();
            meta.ErrorMsg = ErrorCode.None.GetDescriptionFromEnumValue();

            return true;
        }
    }
}
