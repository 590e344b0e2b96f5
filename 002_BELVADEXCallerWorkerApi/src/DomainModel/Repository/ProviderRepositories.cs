/*
 * Repository contracts for client favorites and praises, used by the client mark processors.
 */
using DomainModel.Aggregate;

namespace DomainModel.Repository
{
    public interface IFavoriteRepository : IRepository<Favorite> { }

    public interface IPraiseRepository : IRepository<Praise> { }
}
