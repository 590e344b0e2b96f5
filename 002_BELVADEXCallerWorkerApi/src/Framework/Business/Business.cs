/*
 * Looks up a merchant by user id through a repository taken from the Ninject kernel, then returns
 * a business info response.
 */
using Ninject;

namespace BELVADEX.Caller.WorkerApi.Framework.Business
{
    public class Business
    {

        public BELVADEX.Caller.WorkerApi.Models.Business.BusinessInfoResponse GetBusinessInfo(int id)
        {

            // The repository is fetched from the shared kernel on every call, and the first
            // merchant whose UserId equals id is taken.
            DomainModel.Contract.IMerchant business = DI.Ioc.Kernel.Get<DomainModel.Repository.IMerchantRepository>().First(x => x.UserId == id);


            return new Models.Business.BusinessInfoResponse();
        }
    }
}
