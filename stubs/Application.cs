// Stand-in for the ABP packages Volo.Abp.Ddd.Application, .Ddd.Application.Contracts, .Ddd.Domain, .Guids,
// .MultiTenancy, .Security and .Uow, which are not served: only the members that the application layer calls.
using System.Linq.Expressions;
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Guids;
using Volo.Abp.Modularity;
using Volo.Abp.MultiTenancy;
using Volo.Abp.ObjectMapping;
using Volo.Abp.Uow;
using Volo.Abp.Users;

namespace Volo.Abp.Application
{
    public class AbpDddApplicationModule : AbpModule
    {
        // There is no property injection without Autofac: each application service gets the container that makes it.
        public override void PostConfigureServices(ServiceConfigurationContext context)
        {
            var services = context.Services;
            services.AddHttpContextAccessor();
            foreach (var descriptor in services.Where(d => typeof(Services.ApplicationService).IsAssignableFrom(d.ImplementationType)).ToList())
            {
                services[services.IndexOf(descriptor)] = ServiceDescriptor.Describe(descriptor.ServiceType, provider =>
                {
                    var service = (Services.ApplicationService)ActivatorUtilities.CreateInstance(provider, descriptor.ImplementationType!);
                    service.LazyServiceProvider = provider;
                    return service;
                }, descriptor.Lifetime);
            }
        }
    }
}

namespace Volo.Abp.Application.Services
{
    public interface IApplicationService : IRemoteService
    {
    }

    public abstract class ApplicationService : IApplicationService, ITransientDependency
    {
        public IServiceProvider LazyServiceProvider { get; set; }
        protected Type LocalizationResource { get; set; }
        protected Type ObjectMapperContext { get; set; }
        /// <summary>
        /// Each access resolves the service again, whereas ABP's lazy service provider resolves
        /// once and caches. A transient service such as IObjectMapper therefore comes back as a new
        /// instance on every access.
        /// </summary>
        protected IObjectMapper ObjectMapper => LazyServiceProvider.GetRequiredService<IObjectMapper>();
        protected IGuidGenerator GuidGenerator => LazyServiceProvider.GetRequiredService<IGuidGenerator>();
        protected ICurrentTenant CurrentTenant => LazyServiceProvider.GetRequiredService<ICurrentTenant>();
        protected ICurrentUser CurrentUser => LazyServiceProvider.GetRequiredService<ICurrentUser>();
        protected IUnitOfWork CurrentUnitOfWork => LazyServiceProvider.GetRequiredService<IUnitOfWork>();
    }
}

namespace Volo.Abp.Application.Dtos
{
    public class PagedAndSortedResultRequestDto
    {
        public string? Sorting { get; set; }
        public int SkipCount { get; set; }
        /// <summary>
        /// ABP validates SkipCount as non-negative and MaxResultCount as between 1 and a maximum,
        /// but this stub checks neither.
        /// </summary>
        public int MaxResultCount { get; set; } = 10;
    }

    public class PagedResultDto<T>
    {
        public PagedResultDto()
        {
        }

        public PagedResultDto(long totalCount, IReadOnlyList<T> items)
        {
            TotalCount = totalCount;
            Items = items;
        }

        public long TotalCount { get; set; }
        public IReadOnlyList<T> Items { get; set; }
    }
}

namespace Volo.Abp.Domain.Entities
{
    public class EntityNotFoundException : AbpException
    {
        public EntityNotFoundException(Type entityType, object id)
            : base($"There is no such an entity. Entity type: {entityType.FullName}, id: {id}")
        {
        }
    }
}

namespace Volo.Abp.Domain.Repositories
{
    public interface IRepository<TEntity>
    {
        Task<List<TEntity>> GetListAsync();
        Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate);
    }

    public interface IRepository<TEntity, TKey> : IRepository<TEntity>
    {
        Task<TEntity?> FindAsync(TKey id);
        Task<TEntity> GetAsync(TKey id);
    }
}

namespace Volo.Abp.Guids
{
    public interface IGuidGenerator
    {
        Guid Create();
    }

    public class GuidGenerator : IGuidGenerator, ISingletonDependency
    {
        /// <summary>
        /// ABP's default IGuidGenerator makes sequential Guids, but this stub returns Guid.NewGuid,
        /// so ids come out random.
        /// </summary>
        public Guid Create() => Guid.NewGuid();
    }
}

namespace Volo.Abp.MultiTenancy
{
    public interface ICurrentTenant
    {
        Guid? Id { get; }
    }

    // The back end serves one tenant, the host.
    public class CurrentTenant : ICurrentTenant, ISingletonDependency
    {
        public Guid? Id => null;
    }
}

namespace Volo.Abp.Users
{
    public interface ICurrentUser
    {
        Guid? Id { get; }
    }

    public class CurrentUser(IHttpContextAccessor httpContextAccessor) : ICurrentUser, ITransientDependency
    {
        public Guid? Id => Guid.TryParse(httpContextAccessor.HttpContext?.User.FindFirstValue(ClaimTypes.NameIdentifier), out var id) ? id : null;
    }
}

namespace Volo.Abp.Uow
{
    public interface IUnitOfWork
    {
        Task SaveChangesAsync(CancellationToken cancellationToken = default);
    }
}
