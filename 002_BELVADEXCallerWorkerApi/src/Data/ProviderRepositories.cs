/*
 * Repositories for favorites and praises, inheriting everything from Repository<T>.
 */
using DomainModel.Aggregate;
using DomainModel.Repository;

namespace BELVADEX.Caller.Data
{
    public class FavoriteRepository : Repository<Favorite>, IFavoriteRepository { }

    public class PraiseRepository : Repository<Praise>, IPraiseRepository { }
}
