/*
 * Applies a client's praise, or the withdrawal of a praise, to a worker or a merchant. Each entry
 * point verifies the request token, finds the client by the token's user id and the target by
 * acceptform.Id, then picks the PraiseProcessor call from acceptform.Type. The result goes back
 * through the ref Meta as a success code with its enum description, or as SystemError with the
 * processor's message.
 */
using DomainModel.Repository;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using WebApiCommon;
using Ninject;
using System.Linq;
using DomainModel.Contract;
using BELVADEX.Caller.DI;
using DomainModel.Aggregate;
using System;
using DomainModel.Enum;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Models.Client;
using DomainModel.Service;
using DomainModel.Common;

namespace BELVADEX.Caller.WorkerApi.Framework.Client
{
    public class ClientPraise
    {
        /// <summary>
        /// 击掌阳光店员类
        /// </summary>
        /// <param name="acceptform"></param>
        /// <param name="meta"></param>
        /// <returns></returns>
        public bool Worker(dynamic acceptform, ref Meta meta)
        {
            // meta is passed by ref, so the verifier can write into it; a null token ends the call
            // before any praise action.
            IToken myToken = new Helper().VerifyToken(acceptform.Token.ToString(), ref meta);

            // This is the only false return, so false means the token check failed; every other
            // path returns true and puts the outcome in meta.
            if (myToken == null)
                return false;


            // The acting client comes from the verified token's user id, not from the form.
            IClient client = Ioc.Kernel.Get<IClientRepository>().First(a => a.UserId == myToken.UserId);
         
            // The dynamic Id is converted to an int local here, so the lambda below compares typed
            // ints.
            int myWorkerId = acceptform.Id;
            IWorker worker = Ioc.Kernel.Get<IWorkerRepository>().First(a => a.Id == myWorkerId);
            PraiseProcessor p = Ioc.Kernel.Get<PraiseProcessor>();
            // If Type matches neither case, r stays this newly constructed result and still
            // decides the meta branch below.
            ActionResult r = new ActionResult();
            // Type is cast to int and compared with PraiseType values; for example, a Type equal
            // to (int)PraiseType.Cancel routes to CancelPraise.
            switch ((int)acceptform.Type)
            {
                case (int)PraiseType.Raise:
                    r = p.Praise(client, worker);
                    break;

                case (int)PraiseType.Cancel:
                    r = p.CancelPraise(client, worker);
                    break;

                default:
                    break;
            }

            if (r.IsSuccess)
            {
                meta.ErrorCode = ((int)ErrorCode.Success).ToString();
                // The error code string just written is parsed back to ErrorCode, so the message
                // is the description of ErrorCode.Success.
                meta.ErrorMsg = ((ErrorCode)int.Parse(meta.ErrorCode)).GetDescriptionFromEnumValue(); ;
            }
            else
            {
                // Every processor failure is reported under the single SystemError code, with the
                // processor's own text as the message.
                meta.ErrorCode = ((int)ErrorCode.SystemError).ToString();
                meta.ErrorMsg = r.Message;
            }

            // True only says the request was handled, and the caller reads meta for the praise
            // outcome.
            return true;
        }

        /// <summary>
        /// 击掌阳光商家类
        /// </summary>
        /// <param name="acceptform"></param>
        /// <param name="meta"></param>
        /// <returns></returns>
        public bool Business(dynamic acceptform, ref Meta meta)
        {
            // This follows the same token, lookup and dispatch steps as Worker, but the target is
            // a merchant and the processor's merchant overloads are called.
            IToken myToken = new Helper().VerifyToken(acceptform.Token.ToString(), ref meta);

            if (myToken == null)
                return false;


            IClient client = Ioc.Kernel.Get<IClientRepository>().First(a => a.UserId == myToken.UserId);

            int myMerchantId = acceptform.Id;
            // The merchant is matched on its Id, whereas GetBusinessInfo matches merchants on
            // UserId.
            IMerchant merchant = Ioc.Kernel.Get<IMerchantRepository>().First(a => a.Id == myMerchantId);
            PraiseProcessor p = Ioc.Kernel.Get<PraiseProcessor>();
            ActionResult r = new ActionResult();
            switch ((int)acceptform.Type)
            {
                case (int)PraiseType.Raise:
                    r = p.Praise(client, merchant);
                    break;

                case (int)PraiseType.Cancel:
                    r = p.CancelPraise(client, merchant);
                    break;

                default:
                    break;
            }

            if (r.IsSuccess)
            {
                meta.ErrorCode = ((int)ErrorCode.Success).ToString();
                meta.ErrorMsg = ((ErrorCode)int.Parse(meta.ErrorCode)).GetDescriptionFromEnumValue(); ;
            }
            else
            {
                meta.ErrorCode = ((int)ErrorCode.SystemError).ToString();
                meta.ErrorMsg = r.Message;
            }

            return true;
        }
    }
}
