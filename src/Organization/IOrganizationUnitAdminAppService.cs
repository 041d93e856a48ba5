/*
 * The contract for administering organization units, and the host maps each method to one route
 * under /api/app/organization-unit-admin. It covers creating, updating, moving and deleting units,
 * reading one unit, a page, the full list or the tree, and paging, adding or removing a unit's
 * roles and members. InsertAsync returns nothing, so a caller finds a new unit's id by listing.
 */
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Identity;
using QuaviNia.XTime.Company.Organization.Admin.Dtos;

namespace QuaviNia.XTime.Company.Organization
{
    public interface IOrganizationUnitAdminAppService : IApplicationService
    {
        Task InsertAsync(OrganizationUnitCreateDto input);
        Task DeleteAsync(Guid id);
        Task<OrganizationUnitWithDetailsDto> UpdateAsync(Guid id, OrganizationUnitUpdateDto input);
        Task<OrganizationUnitWithDetailsDto> GetAsync(Guid id);
        Task<PagedResultDto<OrganizationUnitWithDetailsDto>> GetListAsync(OrganizationUnitPageRequest input);
        Task<List<OrganizationUnitWithDetailsDto>> GetListAllAsync();
        Task<List<OrganizationUnitTreeDto>> GetTreeListAllAsync();
        Task<PagedResultDto<IdentityRoleDto>> GetRolesAsync(OrganizationRolesPageRequestDto input);
        Task<PagedResultDto<IdentityUserDto>> GetMembersAsync(OrganizationUsersPageRequestDto input);
        Task AddRolesAsync(OrganizationUnitRoleCreateRequestDto input);
        Task AddMembersAsync(OrganizationUnitUsersCreateRequest input);
        Task UpdateParentIdAsync(Guid id, Guid? parentId);
        Task RemoveMemberAsync(Guid id, Guid userId);
        Task RemoveRoleAsync(Guid id, Guid roleId);
    }
}
