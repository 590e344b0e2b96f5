/*
 * Applies provider and message settings and saves them. Merchant call permission is a flag saved
 * directly, while the worker variant hands over to WorkerProcessor's AllowCall or NotAllowCall.
 * Reading and deleting messages mark each given message and save it one by one.
 */
using System.Collections.Generic;
using DomainModel.Aggregate.MessageAggregate;
using DomainModel.Common;
using DomainModel.Repository;

namespace DomainModel.Service
{
    /// <summary>
    /// 被呼叫设置
    /// </summary>
    public partial class BeCallProcessor
    {
        private readonly WorkerProcessor workerProcessor;
        private readonly IMerchantRepository merchantRepository;

        public BeCallProcessor(WorkerProcessor workerProcessor, IMerchantRepository merchantRepository)
        {
            this.workerProcessor = workerProcessor;
            this.merchantRepository = merchantRepository;
        }

        /// <summary>设置商户是否可以被回访</summary>
        public ActionResult CanBeCall(Aggregate.Merchant merchant, bool isCanBeCall)
        {
            // The flag is saved at once, and success is returned whenever Save returns.
            merchant.IsCanBeCall = isCanBeCall;
            merchantRepository.Save(merchant);
            return ActionResult.Succeed(new ActionResult());
        }

        /// <summary>
        /// 设置师傅是否可以被呼叫
        /// </summary>
        public ActionResult CanBeCall(Aggregate.Worker worker, bool canBeCall)
        {
            // Success is returned once the WorkerProcessor call returns, whichever branch ran.
            if (canBeCall)
            {
                workerProcessor.AllowCall(worker);
            }
            else
            {
                workerProcessor.NotAllowCall(worker);
            }
            return ActionResult.Succeed(new ActionResult());
        }
    }

    /// <summary>
    /// 消息
    /// </summary>
    public class MessageProcessor
    {
        private readonly IMessageRepository messageRepository;

        public MessageProcessor(IMessageRepository messageRepository)
        {
            this.messageRepository = messageRepository;
        }

        /// <summary>
        /// 标记为已读
        /// </summary>
        public void Read(List<Message> messages)
        {
            // An empty list saves nothing; each message gets its own Save call.
            foreach (var message in messages)
            {
                message.IsRead = true;
                messageRepository.Save(message);
            }
        }

        /// <summary>
        /// 删除（标记删除）
        /// </summary>
        public void Delete(List<Message> messages)
        {
            foreach (var message in messages)
            {
                // Deletion here only sets IsDelete and saves the message, instead of calling
                // Delete on the repository.
                message.IsDelete = true;
                messageRepository.Save(message);
            }
        }
    }
}
