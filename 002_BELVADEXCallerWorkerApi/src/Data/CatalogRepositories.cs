/*
 * Gives each catalog, evaluation, share and page-record entity a repository class that implements
 * its domain interface, with all behaviour inherited from Repository<T>.
 */
using DomainModel.Aggregate;
using DomainModel.Aggregate.EvaluationAggregate;
using DomainModel.Aggregate.ShareAggregate;
using DomainModel.Repository;

namespace BELVADEX.Caller.Data
{
    public class HotServiceTypeRepository : Repository<HotServiceType>, IHotServiceTypeRepository { }

    public class EvaluationRepository : Repository<Evaluation>, IEvaluationRepository { }

    public class ShareRepository : Repository<Share>, IShareRepository { }

    public class ShareRecordRepository : Repository<ShareRecord>, IShareRecordRepository { }

    public class PageRecordRepository : Repository<PageRecord>, IPageRecordRepository { }
}
