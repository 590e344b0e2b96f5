/*
 * Validates and records a referral between a referring user and the user who owns a token, and
 * reports the outcome through the caller's Meta. Recommend reads FirstUserId and Token from a
 * dynamic payload and resolves the repositories and the user processor from the Ninject kernel. It
 * sets ErrorCode and ErrorMsg at the first failing check. The checks run in this order: a missing
 * id or token, an unknown token, an unknown referrer, a referrer who registered later, and an
 * existing referrer. SetRecommendInfo runs only when every check passes.
 */
using DomainModel.Service;
using System;
using System.Linq;
using System.Web;
using WebApiCommon;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.DI;
using Ninject;
using BELVADEX.Caller.Framework.Utils;
using DomainModel.Repository;
using DomainModel.Aggregate;

namespace BELVADEX.Caller.WorkerApi.Framework.Common
{
    public class SystemService
    {
        public void Recommend(dynamic obj, ref Meta meta)
        {
            // An absent FirstUserId becomes 0, and the next check reports it as a user-information
            // error.
            int FirstUserId = obj.FirstUserId != null ? Convert.ToInt32(obj.FirstUserId) : 0;
            if (FirstUserId == 0 || obj.Token == null)
            {
                meta.ErrorCode = ((int)DomainModel.Enum.ErrorCode.Failed).ToString();
                meta.ErrorMsg = "用户信息错误";
            }
            else
            {
                // The referrer is loaded before the token is checked. If it is null, that is
                // reported only after the token passes, so an invalid token is reported first.
                var firstUser = Ioc.Kernel.Get<IUserRepository>().First(o => o.UserId == FirstUserId);

                //验证token
                ITokenRepository tokenRepository = Ioc.Kernel.Get<ITokenRepository>();
                IToken Token = tokenRepository.First(obj.Token.ToString());
                if (Token == null)
                {
                    meta.ErrorCode = ((int)DomainModel.Enum.ErrorCode.InValidToken).ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(DomainModel.Enum.ErrorCode.InValidToken);
                }
                else
                {
                    var user = Ioc.Kernel.Get<IUserRepository>().First(a => a.UserId == Token.UserId);

                    if (firstUser == null)
                    {
                        meta.ErrorCode = ((int)DomainModel.Enum.ErrorCode.Failed).ToString();
                        meta.ErrorMsg = "用户信息错误";
                    }
                    // Fails when the referrer registered later than the token owner; equal times
                    // pass.
                    else if (firstUser.CreateTime > user.CreateTime)
                    {
                        meta.ErrorCode = ((int)DomainModel.Enum.ErrorCode.Failed).ToString();
                        meta.ErrorMsg = "推荐人注册时间不能晚于被推荐人";
                    }
                    else if (user.RecommendUserId != 0 && user.RecommendUserId != null)
                    {
                        // A RecommendUserId of 0 and a null one both count as having no referrer.
                        meta.ErrorCode = ((int)DomainModel.Enum.ErrorCode.Failed).ToString();
                        meta.ErrorMsg = user.Name + "已存在推荐人";
                    }
                    //设置推荐关系
                    else
                    {
                        // On success only ErrorCode is set. On failure the processor's own code
                        // and message are passed through.
                        var result = Ioc.Kernel.Get<UserProcessor>().SetRecommendInfo(firstUser, user);
                        if (result.IsSuccess)
                        {
                            meta.ErrorCode = ((int)DomainModel.Enum.ErrorCode.Success).ToString();
                        }
                        else
                        {
                            meta.ErrorCode = result.ErrorCode.GetHashCode().ToString();
                            meta.ErrorMsg = result.Message;
                        }
                    }
                }
            }
        }
    }
}
