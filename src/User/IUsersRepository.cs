/*
 * A keyed repository contract over identity users that adds nothing to IRepository.
 */
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Identity;

namespace QuaviNia.XTime.Company.User
{
    public interface IUsersRepository : IRepository<IdentityUser, Guid>
    {
    }
}
