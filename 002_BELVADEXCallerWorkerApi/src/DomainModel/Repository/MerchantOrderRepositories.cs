/*
 * Declares the repository for merchant services, with no members beyond IRepository<T>.
 */
using DomainModel.Aggregate;

namespace DomainModel.Repository
{
    public interface IMerchantServiceRepository : IRepository<MerchantService> { }
}
