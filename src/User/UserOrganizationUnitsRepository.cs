/*
 * An EF Core repository over the link rows in IdentityDbContext, which inherits its list queries
 * from EfCoreRepository.
 */
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.Identity;

namespace QuaviNia.XTime.Company.User
{
    public class UserOrganizationUnitsRepository(IdentityDbContext dbContext) : EfCoreRepository<IdentityDbContext, IdentityUserOrganizationUnit>(dbContext), IUserOrganizationUnitsRepository
    {
    }
}
