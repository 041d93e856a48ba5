/*
 * Admin service for organization units, built on the identity module's unit manager, user manager
 * and repositories. It creates, renames, deletes and moves units, lists them flat or as a tree,
 * and manages their role and member links. Reads go through the repositories, while writes go
 * through OrganizationUnitManager and IdentityUserManager. Listing methods load the units, fetch
 * all referenced roles in one batch with getRoles, then build each DTO with getOuWithRoles. The
 * tree is rebuilt from the dotted Code strings by the recursive GetTree, not from ParentId.
 */
using Microsoft.AspNetCore.Authorization;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Identity;
using Volo.Abp.MultiTenancy;
using QuaviNia.XTime.Company.Exceptions;
using QuaviNia.XTime.Company.Organization.Admin.Dtos;
using QuaviNia.XTime.Company.User;

namespace QuaviNia.XTime.Company.Organization
{
    /// <summary>
    ///     组织结构
    /// </summary>
    public class OrganizationUnitAdminAppService : CompanyAppService, IOrganizationUnitAdminAppService
    {
        /// <summary>
        /// All collaborators come in through the constructor and are stored in read-only protected
        /// properties, so subclasses can reach them without replacing them.
        /// </summary>
        public OrganizationUnitAdminAppService(
            OrganizationUnitManager organizationUnitManager,
            IdentityUserManager userManager,
            IOrganizationUnitRepository organizationUnitRepository,
            IIdentityUserRepository identityUserRepository,
            IIdentityRoleRepository identityRoleRepository,
            IUsersRepository usersRepository
            )
        {
            _organizationUnitManager = organizationUnitManager;
            _userManager = userManager;
            _organizationUnitRepository = organizationUnitRepository;
            _identityUserRepository = identityUserRepository;
            _identityRoleRepository = identityRoleRepository;
            _usersRepository = usersRepository;
        }

        protected OrganizationUnitManager _organizationUnitManager { get; }
        protected IdentityUserManager _userManager { get; }
        protected IOrganizationUnitRepository _organizationUnitRepository { get; }
        protected IIdentityUserRepository _identityUserRepository { get; }
        protected IIdentityRoleRepository _identityRoleRepository { get; }
        protected IUsersRepository _usersRepository { get; }

        /// <summary>
        /// 创建组织机构
        /// </summary>
        public virtual async Task InsertAsync(OrganizationUnitCreateDto input)
        {
            // A supplied parent must exist: GetCodeOrDefaultAsync returns null for an unknown id,
            // which is turned into DataNotExistsErrorException naming ParentId.
            if (input.ParentId.HasValue)
            {
                string parent = await _organizationUnitManager.GetCodeOrDefaultAsync(input.ParentId.Value).ConfigureAwait(false);
                if (parent == null)
                {
                    throw new DataNotExistsErrorException(nameof(input.ParentId));
                }
            }
            // Display names must be unique among direct siblings, which are the top-level units
            // when ParentId is null. The match is exact string equality, so "Sales" and "sales"
            // can coexist under one parent.
            List<OrganizationUnit> organization = await _organizationUnitManager.FindChildrenAsync(input.ParentId).ConfigureAwait(false);
            if (organization != null)
            {
                if (organization.Where(s => s.DisplayName == input.DisplayName).Any())
                {
                    throw new DataAlreadyExistsErrorException(input.DisplayName);
                }
            }
            // The unit gets the current tenant's id, and its Code is left for the manager's
            // CreateAsync to assign under the parent. The unit of work is then saved before the
            // method returns.
            OrganizationUnit organizationUnit = new OrganizationUnit(GuidGenerator.Create(), input.DisplayName, input.ParentId, CurrentTenant.Id);
            await _organizationUnitManager.CreateAsync(organizationUnit).ConfigureAwait(false);
            await CurrentUnitOfWork.SaveChangesAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// 删除组织机构
        /// </summary>
        public virtual async Task DeleteAsync([Required(ErrorMessage = "{0}不能为空。")] Guid id)
        {
            // The existence check uses FindAsync so a missing id raises
            // DataNotExistsErrorException rather than the repository's not-found error. The
            // manager then removes the unit, including its descendants.
            OrganizationUnit? data = await _organizationUnitRepository.FindAsync(id).ConfigureAwait(false);
            if (data == null)
            {
                throw new DataNotExistsErrorException(nameof(id));
            }
            await _organizationUnitManager.DeleteAsync(id).ConfigureAwait(false);
        }

        /// <summary>
        /// 更新组织机构名称
        /// </summary>
        public virtual async Task<OrganizationUnitWithDetailsDto> UpdateAsync(Guid id, OrganizationUnitUpdateDto input)
        {
            OrganizationUnit? ou = await _organizationUnitRepository.FindAsync(id).ConfigureAwait(false);
            if (ou == null)
            {
                throw new DataNotExistsErrorException(nameof(id));
            }
            // Siblings are looked up under the unit's own parent, and the unit itself is excluded
            // by id. Saving the unchanged name again therefore passes, while taking a sibling's
            // name throws DataAlreadyExistsErrorException.
            List<OrganizationUnit> organization = await _organizationUnitManager.FindChildrenAsync(ou.ParentId).ConfigureAwait(false);
            if (organization.Any())
            {
                if (organization.Where(s => s.DisplayName == input.DisplayName && s.Id != id).Any())
                {
                    throw new DataAlreadyExistsErrorException(input.DisplayName);
                }
            }

            // Only DisplayName is changed. Code and parent stay the same, so the unit's position
            // in the tree is unaffected.
            ou.DisplayName = input.DisplayName;
            await _organizationUnitManager.UpdateAsync(ou).ConfigureAwait(false);
            await CurrentUnitOfWork.SaveChangesAsync().ConfigureAwait(false);

            // After saving, the result is rebuilt through GetAsync, so the caller receives the
            // same shape, with resolved roles, as a plain read.
            OrganizationUnitWithDetailsDto data = await GetAsync(id).ConfigureAwait(false);
            return data;
        }

        /// <summary>
        /// 获取组织机构
        /// </summary>
        public virtual async Task<OrganizationUnitWithDetailsDto> GetAsync([Required(ErrorMessage = "{0}不能为空。")] Guid id)
        {
            // The repository's GetAsync throws its own entity-not-found error for an unknown id,
            // unlike the FindAsync checks in DeleteAsync and UpdateAsync.
            OrganizationUnit ou = await _organizationUnitRepository.GetAsync(id).ConfigureAwait(false);
            // The single unit is wrapped in a list so it can share the batched role lookup used by
            // the list methods.
            Dictionary<Guid, IdentityRole> roles = await getRoles(new List<OrganizationUnit>() { ou }).ConfigureAwait(false);
            OrganizationUnitWithDetailsDto data = await getOuWithRoles(ou, roles).ConfigureAwait(false);
            return data;

        }

        /// <summary>
        /// 获取组织机构列表
        /// </summary>
        public virtual async Task<PagedResultDto<OrganizationUnitWithDetailsDto>> GetListAsync(OrganizationUnitPageRequest input)
        {
            List<OrganizationUnitWithDetailsDto> rt = new List<OrganizationUnitWithDetailsDto>();
            // The name filter runs in the repository query, and a null Filter returns every unit.
            // Paging is then applied in memory on the full result.
            List<OrganizationUnit> organizationUnits = await _organizationUnitRepository.GetListAsync(x => input.Filter == null || x.DisplayName.Contains(input.Filter)).ConfigureAwait(false);
            // Example: with 25 matching units, SkipCount 20 and MaxResultCount 10, the page holds
            // 5 items while the total count stays 25.
            List<OrganizationUnit> page = organizationUnits.Skip(input.SkipCount).Take(input.MaxResultCount).ToList();
            // Roles are resolved only for the units on the current page, keeping the role query
            // limited to what is returned.
            Dictionary<Guid, IdentityRole> roles = await getRoles(page).ConfigureAwait(false);
            foreach (OrganizationUnit ou in page)
            {
                // Scalar fields are copied directly. Roles come from getOuWithRoles, with an empty
                // list when the unit's Roles collection is null.
                OrganizationUnitWithDetailsDto item = new OrganizationUnitWithDetailsDto()
                {
                    Id = ou.Id,
                    ParentId = ou.ParentId,
                    Code = ou.Code,
                    DisplayName = ou.DisplayName,
                    Roles = ou.Roles == null ? new List<IdentityRoleDto>() : (await getOuWithRoles(ou, roles).ConfigureAwait(false)).Roles,
                };
                rt.Add(item);
            }
            // The total is the count of all filtered units, not the page size, so clients can
            // compute the number of pages.
            PagedResultDto<OrganizationUnitWithDetailsDto> data = new PagedResultDto<OrganizationUnitWithDetailsDto>(organizationUnits.Count, rt);
            return data;
        }

        /// <summary>
        /// 获取组织机构
        /// </summary>

        public virtual async Task<List<OrganizationUnitWithDetailsDto>> GetListAllAsync()
        {
            List<OrganizationUnitWithDetailsDto> rt = new List<OrganizationUnitWithDetailsDto>();
            // Returns every unit with no filter or paging, using the same per-unit DTO
            // construction as GetListAsync.
            List<OrganizationUnit> organizationUnits = await _organizationUnitRepository.GetListAsync().ConfigureAwait(false);
            Dictionary<Guid, IdentityRole> roles = await getRoles(organizationUnits).ConfigureAwait(false);
            foreach (OrganizationUnit ou in organizationUnits)
            {
                OrganizationUnitWithDetailsDto item = new OrganizationUnitWithDetailsDto()
                {
                    Id = ou.Id,
                    ParentId = ou.ParentId,
                    Code = ou.Code,
                    DisplayName = ou.DisplayName,
                    Roles = ou.Roles == null ? new List<IdentityRoleDto>() : (await getOuWithRoles(ou, roles).ConfigureAwait(false)).Roles,
                };
                rt.Add(item);
            }
            return rt;
        }


        /// <summary>
        /// 获取组织机构树列表
        /// </summary>

        public virtual async Task<List<OrganizationUnitTreeDto>> GetTreeListAllAsync()
        {
            // All units are loaded once and projected to tree DTOs. GetTree then nests them in
            // memory without further queries.
            List<OrganizationUnit> dataList = await _organizationUnitRepository.GetListAsync().ConfigureAwait(false);

            IEnumerable<OrganizationUnitTreeDto> items = dataList.Select(p => new OrganizationUnitTreeDto()
            {
                Id = p.Id,
                ParentId = p.ParentId,
                Code = p.Code,
                DisplayName = p.DisplayName,
            });

            // Building starts at depth 0 with an empty prefix, which matches every code, so the
            // roots are the codes that contain no dot.
            return GetTree(items.ToList(), 0, "");
        }

        /// <summary>
        /// 获取组织机构/角色
        /// </summary>
        public virtual async Task<PagedResultDto<IdentityRoleDto>> GetRolesAsync(OrganizationRolesPageRequestDto input)
        {
            // The unit is loaded first, so an unknown id throws before any role query runs.
            // Sorting and paging are applied by the repository, and the total comes from a
            // separate count query.
            OrganizationUnit organizationUnit = await _organizationUnitRepository.GetAsync(input.Id).ConfigureAwait(false);
            List<IdentityRole> list = await _organizationUnitRepository.GetRolesAsync(organizationUnit, input.Sorting, input.MaxResultCount, input.SkipCount).ConfigureAwait(false);
            int count = await _organizationUnitRepository.GetRolesCountAsync(organizationUnit).ConfigureAwait(false);
            PagedResultDto<IdentityRoleDto> response = new(count, ObjectMapper.Map<List<IdentityRole>, List<IdentityRoleDto>>(list));
            return response;
        }

        /// <summary>
        /// 获取组织机构成员列表
        /// </summary>
        public virtual async Task<PagedResultDto<IdentityUserDto>> GetMembersAsync(OrganizationUsersPageRequestDto input)
        {
            try
            {
                OrganizationUnit organizationUnit = await _organizationUnitRepository.GetAsync(input.Id).ConfigureAwait(false);
                // The same Filter is passed to both the member query and the count query, so the
                // total matches the filtered member list.
                List<IdentityUser> list = await _organizationUnitRepository.GetMembersAsync(organizationUnit,
                                                      input.Sorting,
                                                      input.MaxResultCount,
                                                      input.SkipCount,
                                                      input.Filter).ConfigureAwait(false);
                int count = await _organizationUnitRepository.GetMembersCountAsync(organizationUnit, input.Filter).ConfigureAwait(false);
                PagedResultDto<IdentityUserDto> res = new PagedResultDto<IdentityUserDto>(
                                     count,
                                     ObjectMapper.Map<List<IdentityUser>, List<IdentityUserDto>>(list));
                return res;

            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// 添加组织机构成员角色
        /// </summary>
        public virtual async Task AddRolesAsync(OrganizationUnitRoleCreateRequestDto input)
        {
            // Each role id is linked through its own manager call, one after another. Note the
            // manager takes the role id first and the unit id second.
            foreach (Guid roleId in input.RoleIds)
            {
                await _organizationUnitManager.AddRoleToOrganizationUnitAsync(roleId, input.Id).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// 批量添加组织机构成员列表
        /// </summary>
        public virtual async Task AddMembersAsync(OrganizationUnitUsersCreateRequest input)
        {
            foreach (Guid userId in input.UserIds)
            {
                // Each user is added through the user manager, which takes the user id first and
                // the unit id second.
                await _userManager.AddToOrganizationUnitAsync(userId, input.Id).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// 设置组织机构父节点
        /// </summary>
        public virtual async Task UpdateParentIdAsync(Guid id, Guid? parentId)
        {
            // MoveAsync reparents the unit and recomputes the Code of the unit and its
            // descendants. A null parentId moves it to the top level.
            await _organizationUnitManager.MoveAsync(id, parentId).ConfigureAwait(false);
        }

        /// <summary>
        /// 移除组织机构成员
        /// </summary>
        public virtual async Task RemoveMemberAsync(Guid id, Guid userId)
        {
            // Here id is the organization unit, and it is passed second because the user manager
            // expects the user id first.
            await _userManager.RemoveFromOrganizationUnitAsync(userId, id).ConfigureAwait(false);
        }

        /// <summary>
        /// 移除组织机构角色
        /// </summary>
        public virtual async Task RemoveRoleAsync(Guid id, Guid roleId)
        {
            // The role id goes first and the unit id second, matching the manager's parameter
            // order.
            await _organizationUnitManager.RemoveRoleFromOrganizationUnitAsync(roleId, id).ConfigureAwait(false);
        }

        /// <summary>
        /// 获取组织角色列表
        /// </summary>
        [RemoteService(isEnabled: false)]
        private async Task<OrganizationUnitWithDetailsDto> getOuWithRoles(OrganizationUnit ou, Dictionary<Guid, IdentityRole> roles)
        {
            // The mapped DTO's Roles list is replaced with a fresh list, so only roles resolved
            // from the dictionary are included.
            OrganizationUnitWithDetailsDto dto = ObjectMapper.Map<OrganizationUnit, OrganizationUnitWithDetailsDto>(ou);
            dto.Roles = new List<IdentityRoleDto>();
            foreach (OrganizationUnitRole role in ou.Roles)
            {
                // Role links whose id is not in the dictionary, for example a role that could not
                // be loaded, are skipped silently.
                IdentityRole? r = roles.GetOrDefault(role.RoleId);
                if (r != null)
                {
                    dto.Roles.Add(ObjectMapper.Map<IdentityRole, IdentityRoleDto>(r));
                }
            }
            // No awaited work happens here. The method wraps its synchronous result in a completed
            // task.
            return await Task.FromResult(dto).ConfigureAwait(false);
        }

        /// <summary>
        /// Collects the distinct role ids across all given units and loads those roles in one
        /// query. Example: unit A linked to r1 and r2 and unit B linked to r2 gives ids [r1, r2]
        /// and a two-entry dictionary keyed by role id.
        /// </summary>
        [RemoteService(isEnabled: false)]
        private async Task<Dictionary<Guid, IdentityRole>> getRoles(IEnumerable<OrganizationUnit> ou)
        {
            Guid[] ids = ou.SelectMany(q => q.Roles).Select(t => t.RoleId).Distinct().ToArray();
            List<IdentityRole> dbRoles = await _identityRoleRepository.GetListAsync(ids).ConfigureAwait(false);
            Dictionary<Guid, IdentityRole> result = dbRoles.ToDictionary(u => u.Id, u => u);
            return result;
        }

        /// <summary>
        /// 获取组织机构列表
        /// </summary>
        [RemoteService(isEnabled: false)]
        private List<OrganizationUnitTreeDto> GetTree(List<OrganizationUnitTreeDto> items, int deep, string prefix)
        {
            // A unit belongs at a level when its Code starts with the parent's code and contains
            // exactly deep dots. Example: "00001" has no dots and is a root, while "00001.00002"
            // has one dot and falls under "00001". Each match recurses one level deeper with its
            // own code as the prefix, and leaves end with an empty TreeChildren list.
            return (from p in items
                    where p.Code.StartsWith(prefix) && p.Code.Count(a => a == '.') == deep
                    select new
                    {
                        p,
                        subs = GetTree(items, deep + 1, p.Code)
                    }).Select(a => new OrganizationUnitTreeDto
                    {
                        Id = a.p.Id,
                        ParentId = a.p.ParentId,
                        Code = a.p.Code,
                        DisplayName = a.p.DisplayName,
                        TreeChildren = a.subs.ToList()
                    }).ToList();
        }
    }
}
