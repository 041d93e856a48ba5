/*
 * Request and response shapes for the organization unit admin routes. The create and update bodies
 * arrive as JSON, while the paged requests inherit Sorting, SkipCount and MaxResultCount and are
 * filled by the host from the query string. The responses describe a unit with its code and roles,
 * either flat or as a tree.
 */
using Volo.Abp.Application.Dtos;
using Volo.Abp.Identity;

namespace QuaviNia.XTime.Company.Organization.Admin.Dtos
{
    public class OrganizationUnitCreateDto
    {
        public Guid? ParentId { get; set; }
        public string DisplayName { get; set; }
    }

    public class OrganizationUnitUpdateDto
    {
        public string DisplayName { get; set; }
    }

    public class OrganizationUnitCreateResponseDto
    {
    }

    public class OrganizationUnitWithDetailsDto
    {
        public Guid Id { get; set; }
        public Guid? ParentId { get; set; }
        public string Code { get; set; }
        public string DisplayName { get; set; }
        public List<IdentityRoleDto> Roles { get; set; }
    }

    public class OrganizationUnitTreeDto
    {
        public Guid Id { get; set; }
        public Guid? ParentId { get; set; }
        public string Code { get; set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// The list holds the same type, so one DTO can carry a whole subtree.
        /// </summary>
        public List<OrganizationUnitTreeDto> TreeChildren { get; set; }
    }

    /// <summary>
    /// Filter is read from the query, and it stays null when the key is absent.
    /// </summary>
    public class OrganizationUnitPageRequest : PagedAndSortedResultRequestDto
    {
        public string Filter { get; set; }
    }

    public class OrganizationRolesPageRequestDto : PagedAndSortedResultRequestDto
    {
        public Guid Id { get; set; }
    }

    public class OrganizationUsersPageRequestDto : PagedAndSortedResultRequestDto
    {
        public Guid Id { get; set; }
        public string Filter { get; set; }
    }

    public class OrganizationUnitRoleCreateRequestDto
    {
        public Guid Id { get; set; }
        public List<Guid> RoleIds { get; set; }
    }

    public class OrganizationUnitUsersCreateRequest
    {
        public Guid Id { get; set; }
        public List<Guid> UserIds { get; set; }
    }
}
