/*
 * Gives the organization units a user belongs to, for a given user or the signed-in one, read from
 * ABP Identity repositories. Both pairs of methods load every unit, then the user's membership
 * rows, keep the units whose Id appears in those rows and project them to OrganizationUnitTreeDto.
 * The Organization variant nests the result by dotted Code through GetTree. The Joined variant
 * returns the same units as a flat list.
 */
using Microsoft.AspNetCore.Authorization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Identity;
using QuaviNia.XTime.Company.Exceptions;
using QuaviNia.XTime.Company.Organization.Admin.Dtos;

namespace QuaviNia.XTime.Company.User
{
    /// <summary>
    /// 用户信息管理服务
    /// </summary>
    [Authorize]
    public class UsersAdminAppService : CompanyAppService, IUsersAdminAppService
    {
        /// <summary>
        /// Source of all organization units, which each query reads in full before filtering.
        /// </summary>
        private readonly IOrganizationUnitRepository _organizationUnitRepository;
        /// <summary>
        /// Membership rows that link users to organization units, filtered by UserId.
        /// </summary>
        private readonly IUserOrganizationUnitsRepository _userOrganizationUnitsRepository;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="organizationUnitRepository"></param>
        /// <param name="userOrganizationUnitsRepository"></param>
        public UsersAdminAppService(IOrganizationUnitRepository organizationUnitRepository, IUserOrganizationUnitsRepository userOrganizationUnitsRepository)
        {
            _organizationUnitRepository = organizationUnitRepository;
            _userOrganizationUnitsRepository = userOrganizationUnitsRepository;
        }

        /// <summary>
        /// 获取登录用户所属机构树状结构
        /// </summary>
        /// <returns>机构树形结构</returns>
        public virtual async Task<List<OrganizationUnitTreeDto>> GetCurrentUserOrganizationAsync()
        {
            // When no user is signed in, CurrentUser.Id is null and the overload's check throws
            // ParameterValueErrorException.
            return await GetCurrentUserOrganizationAsync(CurrentUser.Id).ConfigureAwait(false);
        }

        /// <summary>
        /// 获取指定用户所属机构树状结构
        /// </summary>
        /// <param name="userId">用户Id</param>
        /// <returns>机构树形结构</returns>
        /// <exception cref="ParameterValueErrorException">参数异常</exception>
        public virtual async Task<List<OrganizationUnitTreeDto>> GetCurrentUserOrganizationAsync(Guid? userId)
        {
            if (userId == null || userId == Guid.Empty)
            {
                throw new ParameterValueErrorException(nameof(userId));
            }
            // Units are loaded first, so an empty unit table returns an empty list without
            // querying memberships.
            var dataList = await _organizationUnitRepository.GetListAsync().ConfigureAwait(false);
            if (!dataList.Any())
            {
                return new List<OrganizationUnitTreeDto>();
            }
            var userOrganizationUnits = await _userOrganizationUnitsRepository.GetListAsync(x => x.UserId == userId).ConfigureAwait(false);
            if (!userOrganizationUnits.Any())
            {
                return new List<OrganizationUnitTreeDto>();
            }
            // Units that a membership row names but that are not in dataList are dropped silently.
            var userOrganizationList = dataList.Where(x => userOrganizationUnits.Select(a => a.OrganizationUnitId).ToList().Contains(x.Id)).ToList();
            var items = userOrganizationList.Select(p => new OrganizationUnitTreeDto
            {
                Id = p.Id,
                ParentId = p.ParentId,
                Code = p.Code,
                DisplayName = p.DisplayName,
            });

            // Depth 0 with an empty prefix selects as roots those units that have no ancestor in
            // the user's own set.
            return GetTree(items.ToList(), 0, "");
        }

        /// <summary>
        /// 获取登录用户加入机构树状结构
        /// </summary>
        /// <returns>机构树形结构</returns>
        public virtual async Task<List<OrganizationUnitTreeDto>> GetCurrentUserJoinedOrganizationAsync()
        {
            // Same selection as GetCurrentUserOrganizationAsync, but without nesting.
            return await GetCurrentUserJoinedOrganizationAsync(CurrentUser.Id).ConfigureAwait(false);
        }

        /// <summary>
        /// 获取指定用户加入机构树状结构
        /// </summary>
        /// <param name="userId">用户Id</param>
        /// <returns>机构树形结构</returns>
        /// <exception cref="ParameterValueErrorException">参数异常</exception>
        public virtual async Task<List<OrganizationUnitTreeDto>> GetCurrentUserJoinedOrganizationAsync(Guid? userId)
        {
            if (userId == null || userId == Guid.Empty)
            {
                throw new ParameterValueErrorException(nameof(userId));
            }
            var dataList = await _organizationUnitRepository.GetListAsync().ConfigureAwait(false);
            if (!dataList.Any())
            {
                return new List<OrganizationUnitTreeDto>();
            }
            var userOrganizationUnits = await _userOrganizationUnitsRepository.GetListAsync(x => x.UserId == userId).ConfigureAwait(false);
            if (!userOrganizationUnits.Any())
            {
                return new List<OrganizationUnitTreeDto>();
            }
            var userOrganizationList = dataList.Where(x => userOrganizationUnits.Select(a => a.OrganizationUnitId).ToList().Contains(x.Id)).ToList();
            var items = userOrganizationList.Select(p => new OrganizationUnitTreeDto
            {
                Id = p.Id,
                ParentId = p.ParentId,
                Code = p.Code,
                DisplayName = p.DisplayName,
            });
            // TreeChildren is left unset, so every unit appears at the top level whatever its Code
            // depth.
            return items.ToList();
        }

        /// <summary>
        /// 获取机构树状结构
        /// </summary>
        /// <param name="items">原始结构</param>
        /// <param name="deep">默认层级</param>
        /// <param name="prefix">Code前缀</param>
        /// <returns>机构树状结构</returns>
        [RemoteService(isEnabled: false)]
        private List<OrganizationUnitTreeDto> GetTree(List<OrganizationUnitTreeDto> items, int deep, string prefix)
        {
            // An item sits at level deep when exactly deep other items' Codes plus "." are
            // prefixes of its Code, which counts its ancestors present in the list. For example,
            // with "A", "A.B" and "A.B.C", "A" is a root, "A.B" is found under prefix "A" at depth
            // 1, and "A.B.C" is found under "A.B" at depth 2. If "A.B" is missing, "A.B.C" has one
            // ancestor, so it attaches directly under "A". ParentId is copied as stored and may
            // point to a unit outside the tree.
            return items
                .Where(p => p.Code.StartsWith(prefix) && items.Count(a => p.Code.StartsWith(a.Code + ".")) == deep)
                .Select(p => new { p, subs = GetTree(items, deep + 1, p.Code) })
                .Select(a => new OrganizationUnitTreeDto
                {
                    Id = a.p.Id,
                    ParentId = a.p.ParentId,
                    Code = a.p.Code,
                    DisplayName = a.p.DisplayName,
                    TreeChildren = a.subs.ToList(),
                }).ToList();
        }
    }
}
