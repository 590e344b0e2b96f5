/*
 * Repository contracts for call logs, messages and feedback; only the message contract adds a
 * member, a lookup by string id.
 */
using DomainModel.Aggregate;
using DomainModel.Aggregate.MessageAggregate;

namespace DomainModel.Repository
{
    public interface ICallLogRepository : IRepository<CallLog> { }

    public interface IMessageRepository : IRepository<Message>
    {
        /// <summary>
        /// 按编号取消息，没有时为 null
        /// </summary>
        Message Get(string id);
    }

    public interface IFeedbackRepository : IRepository<Feedback> { }
}
