/*
 * Repositories for call logs, messages and feedback; MessageRepository adds a lookup by string id.
 */
using DomainModel.Aggregate;
using DomainModel.Aggregate.MessageAggregate;
using DomainModel.Repository;

namespace BELVADEX.Caller.Data
{
    public class CallLogRepository : Repository<CallLog>, ICallLogRepository { }

    public class MessageRepository : Repository<Message>, IMessageRepository
    {
        public Message Get(string id)
        {
            int messageId;
            // A non-numeric id gives null instead of throwing: "12" finds message 12, while "abc"
            // returns null.
            return int.TryParse(id, out messageId) ? First(x => x.Id == messageId) : null;
        }
    }

    public class FeedbackRepository : Repository<Feedback>, IFeedbackRepository { }
}
