/*
 * Gives hot service types, evaluations, shares, share records and page records their own
 * repository interfaces, each just IRepository<T> for that aggregate.
 */
using DomainModel.Aggregate;
using DomainModel.Aggregate.EvaluationAggregate;
using DomainModel.Aggregate.ShareAggregate;

namespace DomainModel.Repository
{
    public interface IHotServiceTypeRepository : IRepository<HotServiceType> { }

    public interface IEvaluationRepository : IRepository<Evaluation> { }

    public interface IShareRepository : IRepository<Share> { }

    public interface IShareRecordRepository : IRepository<ShareRecord> { }

    public interface IPageRecordRepository : IRepository<PageRecord> { }
}
