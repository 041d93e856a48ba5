/*
 * An EF Core repository for identity users, with find, get and list inherited from
 * EfCoreRepository.
 */
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.Identity;

namespace QuaviNia.XTime.Company.User
{
    public class UsersRepository(IdentityDbContext dbContext) : EfCoreRepository<IdentityDbContext, IdentityUser, Guid>(dbContext), IUsersRepository
    {
    }
}
