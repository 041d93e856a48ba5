// Stand-in for the ABP packages Volo.Abp.Identity.Domain, .Identity.EntityFrameworkCore and Volo.Abp.EntityFrameworkCore,
// which are not served: identity entities, managers and repositories, in the SQLite database of connection string "Default".
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.Modularity;
using Volo.Abp.Uow;

namespace Volo.Abp.Identity
{
    public class AbpIdentityDomainModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.AddDbContext<IdentityDbContext>((provider, options) =>
                options.UseSqlite(provider.GetRequiredService<IConfiguration>().GetConnectionString("Default")));
        }

        public override void OnApplicationInitialization(ApplicationInitializationContext context)
        {
            using var scope = context.ServiceProvider.CreateScope();
            // ABP's identity module neither registers a database nor creates one. Here
            // EnsureCreated builds the schema at start-up when the database has no tables.
            scope.ServiceProvider.GetRequiredService<IdentityDbContext>().Database.EnsureCreated();
        }
    }

    public class IdentityUser
    {
        public Guid Id { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
    }

    public class IdentityRole
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class IdentityUserOrganizationUnit
    {
        public Guid UserId { get; set; }
        public Guid OrganizationUnitId { get; set; }
    }

    public class OrganizationUnitRole
    {
        public Guid OrganizationUnitId { get; set; }
        public Guid RoleId { get; set; }
    }

    public class OrganizationUnit
    {
        public OrganizationUnit(Guid id, string displayName, Guid? parentId = null, Guid? tenantId = null)
        {
            Id = id;
            DisplayName = displayName;
            ParentId = parentId;
            TenantId = tenantId;
        }

        public Guid Id { get; set; }
        public Guid? TenantId { get; set; }
        public Guid? ParentId { get; set; }
        public string Code { get; set; }
        public string DisplayName { get; set; }
        public List<OrganizationUnitRole> Roles { get; set; } = new List<OrganizationUnitRole>();
    }

    public class IdentityUserDto
    {
        public Guid Id { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
    }

    public class IdentityRoleDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class IdentityDbContext(DbContextOptions<IdentityDbContext> options) : DbContext(options)
    {
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<IdentityUser>();
            modelBuilder.Entity<IdentityRole>();
            modelBuilder.Entity<IdentityUserOrganizationUnit>().HasKey(x => new { x.UserId, x.OrganizationUnitId });
            modelBuilder.Entity<OrganizationUnitRole>().HasKey(x => new { x.OrganizationUnitId, x.RoleId });
            modelBuilder.Entity<OrganizationUnit>().Navigation(x => x.Roles).AutoInclude();
        }
    }

    public class EfCoreUnitOfWork(IdentityDbContext dbContext) : IUnitOfWork, ITransientDependency
    {
        /// <summary>
        /// ABP's unit of work also begins, commits and rolls back transactions around the request,
        /// while this one only calls SaveChangesAsync on the request's context.
        /// </summary>
        public Task SaveChangesAsync(CancellationToken cancellationToken = default) => dbContext.SaveChangesAsync(cancellationToken);
    }

    public interface IIdentityUserRepository : IRepository<IdentityUser, Guid>
    {
    }

    public interface IIdentityRoleRepository : IRepository<IdentityRole, Guid>
    {
        Task<List<IdentityRole>> GetListAsync(IEnumerable<Guid> ids);
    }

    public interface IOrganizationUnitRepository : IRepository<OrganizationUnit, Guid>
    {
        Task<List<IdentityRole>> GetRolesAsync(OrganizationUnit organizationUnit, string sorting, int maxResultCount, int skipCount);
        Task<int> GetRolesCountAsync(OrganizationUnit organizationUnit);
        Task<List<IdentityUser>> GetMembersAsync(OrganizationUnit organizationUnit, string sorting, int maxResultCount, int skipCount, string filter);
        Task<int> GetMembersCountAsync(OrganizationUnit organizationUnit, string filter);
    }

    public class EfCoreIdentityUserRepository(IdentityDbContext dbContext) : EfCoreRepository<IdentityDbContext, IdentityUser, Guid>(dbContext), IIdentityUserRepository
    {
    }

    public class EfCoreIdentityRoleRepository(IdentityDbContext dbContext) : EfCoreRepository<IdentityDbContext, IdentityRole, Guid>(dbContext), IIdentityRoleRepository
    {
        public Task<List<IdentityRole>> GetListAsync(IEnumerable<Guid> ids) => GetListAsync(x => ids.Contains(x.Id));
    }

    public class EfCoreOrganizationUnitRepository(IdentityDbContext dbContext) : EfCoreRepository<IdentityDbContext, OrganizationUnit, Guid>(dbContext), IOrganizationUnitRepository
    {
        public Task<List<IdentityRole>> GetRolesAsync(OrganizationUnit organizationUnit, string sorting, int maxResultCount, int skipCount)
        {
            return Roles(organizationUnit).OrderBy(string.IsNullOrWhiteSpace(sorting) ? nameof(IdentityRole.Name) : sorting).PageBy(skipCount, maxResultCount).ToListAsync();
        }

        public Task<int> GetRolesCountAsync(OrganizationUnit organizationUnit) => Roles(organizationUnit).CountAsync();

        public Task<List<IdentityUser>> GetMembersAsync(OrganizationUnit organizationUnit, string sorting, int maxResultCount, int skipCount, string filter)
        {
            return Members(organizationUnit, filter).OrderBy(string.IsNullOrWhiteSpace(sorting) ? nameof(IdentityUser.UserName) : sorting).PageBy(skipCount, maxResultCount).ToListAsync();
        }

        public Task<int> GetMembersCountAsync(OrganizationUnit organizationUnit, string filter) => Members(organizationUnit, filter).CountAsync();

        private IQueryable<IdentityRole> Roles(OrganizationUnit organizationUnit)
        {
            return DbContext.Set<IdentityRole>().Where(r => DbContext.Set<OrganizationUnitRole>().Any(x => x.OrganizationUnitId == organizationUnit.Id && x.RoleId == r.Id));
        }

        private IQueryable<IdentityUser> Members(OrganizationUnit organizationUnit, string filter)
        {
            return DbContext.Set<IdentityUser>()
                .Where(u => DbContext.Set<IdentityUserOrganizationUnit>().Any(x => x.OrganizationUnitId == organizationUnit.Id && x.UserId == u.Id))
                .WhereIf(!string.IsNullOrWhiteSpace(filter), u => u.UserName.Contains(filter!) || u.Email.Contains(filter!));
        }
    }

    public class OrganizationUnitManager(IdentityDbContext dbContext, IOrganizationUnitRepository organizationUnitRepository, IIdentityRoleRepository identityRoleRepository)
        : ITransientDependency
    {
        public async Task<string?> GetCodeOrDefaultAsync(Guid id) => (await organizationUnitRepository.FindAsync(id))?.Code;

        public async Task<List<OrganizationUnit>> FindChildrenAsync(Guid? parentId, bool recursive = false)
        {
            if (!recursive)
            {
                return await organizationUnitRepository.GetListAsync(x => x.ParentId == parentId);
            }
            string? code = parentId == null ? null : await GetCodeOrDefaultAsync(parentId.Value);
            return await organizationUnitRepository.GetListAsync(x => code == null || x.Code.StartsWith(code + "."));
        }

        // Codes are five digits a level, joined by dots: 00001, 00001.00001, 00002.
        public async Task CreateAsync(OrganizationUnit organizationUnit)
        {
            // ABP's manager, here and in UpdateAsync, rejects a display name already used by
            // another unit under the same parent. This stub checks neither case.
            organizationUnit.Code = await GetNextChildCodeAsync(organizationUnit.ParentId);
            dbContext.Add(organizationUnit);
        }

        public Task UpdateAsync(OrganizationUnit organizationUnit)
        {
            dbContext.Update(organizationUnit);
            return Task.CompletedTask;
        }

        public async Task DeleteAsync(Guid id)
        {
            OrganizationUnit organizationUnit = await organizationUnitRepository.GetAsync(id);
            List<OrganizationUnit> units = await FindChildrenAsync(id, true);
            units.Add(organizationUnit);
            List<Guid> ids = units.Select(x => x.Id).ToList();
            dbContext.RemoveRange(dbContext.Set<IdentityUserOrganizationUnit>().Where(x => ids.Contains(x.OrganizationUnitId)));
            dbContext.RemoveRange(units);
        }

        public async Task MoveAsync(Guid id, Guid? parentId)
        {
            OrganizationUnit organizationUnit = await organizationUnitRepository.GetAsync(id);
            if (organizationUnit.ParentId == parentId)
            {
                return;
            }
            List<OrganizationUnit> children = await FindChildrenAsync(id, true);
            string oldCode = organizationUnit.Code;
            organizationUnit.Code = await GetNextChildCodeAsync(parentId);
            organizationUnit.ParentId = parentId;
            foreach (OrganizationUnit child in children)
            {
                child.Code = organizationUnit.Code + child.Code.Substring(oldCode.Length);
            }
        }

        public async Task AddRoleToOrganizationUnitAsync(Guid roleId, Guid organizationUnitId)
        {
            await identityRoleRepository.GetAsync(roleId);
            OrganizationUnit organizationUnit = await organizationUnitRepository.GetAsync(organizationUnitId);
            if (!organizationUnit.Roles.Any(x => x.RoleId == roleId))
            {
                organizationUnit.Roles.Add(new OrganizationUnitRole { OrganizationUnitId = organizationUnitId, RoleId = roleId });
            }
        }

        public async Task RemoveRoleFromOrganizationUnitAsync(Guid roleId, Guid organizationUnitId)
        {
            OrganizationUnit organizationUnit = await organizationUnitRepository.GetAsync(organizationUnitId);
            organizationUnit.Roles.RemoveAll(x => x.RoleId == roleId);
        }

        private async Task<string> GetNextChildCodeAsync(Guid? parentId)
        {
            string? last = (await FindChildrenAsync(parentId)).Select(x => x.Code).Max();
            if (last != null)
            {
                int start = last.LastIndexOf('.') + 1;
                return last.Substring(0, start) + (int.Parse(last.Substring(start)) + 1).ToString("D5");
            }
            string? parentCode = parentId == null ? null : await GetCodeOrDefaultAsync(parentId.Value);
            return parentCode == null ? "00001" : parentCode + ".00001";
        }
    }

    public class IdentityUserManager(IdentityDbContext dbContext, IIdentityUserRepository identityUserRepository, IOrganizationUnitRepository organizationUnitRepository)
        : ITransientDependency
    {
        public async Task AddToOrganizationUnitAsync(Guid userId, Guid organizationUnitId)
        {
            await identityUserRepository.GetAsync(userId);
            await organizationUnitRepository.GetAsync(organizationUnitId);
            // ABP's manager also rejects a user who has reached the configured maximum number of
            // organization units. This stub only skips a link that already exists.
            if (await dbContext.FindAsync<IdentityUserOrganizationUnit>(userId, organizationUnitId) == null)
            {
                dbContext.Add(new IdentityUserOrganizationUnit { UserId = userId, OrganizationUnitId = organizationUnitId });
            }
        }

        public async Task RemoveFromOrganizationUnitAsync(Guid userId, Guid organizationUnitId)
        {
            IdentityUserOrganizationUnit? link = await dbContext.FindAsync<IdentityUserOrganizationUnit>(userId, organizationUnitId);
            if (link != null)
            {
                dbContext.Remove(link);
            }
        }
    }
}

namespace Volo.Abp.EntityFrameworkCore
{
    public abstract class EfCoreRepository<TDbContext, TEntity>(TDbContext dbContext) : IRepository<TEntity>, ITransientDependency
        where TDbContext : DbContext
        where TEntity : class
    {
        protected TDbContext DbContext => dbContext;

        public Task<List<TEntity>> GetListAsync() => DbContext.Set<TEntity>().ToListAsync();

        public Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate) => DbContext.Set<TEntity>().Where(predicate).ToListAsync();
    }

    public abstract class EfCoreRepository<TDbContext, TEntity, TKey>(TDbContext dbContext) : EfCoreRepository<TDbContext, TEntity>(dbContext), IRepository<TEntity, TKey>
        where TDbContext : DbContext
        where TEntity : class
    {
        public async Task<TEntity?> FindAsync(TKey id) => await DbContext.FindAsync<TEntity>(id);

        public async Task<TEntity> GetAsync(TKey id) => await FindAsync(id) ?? throw new EntityNotFoundException(typeof(TEntity), id!);
    }
}
