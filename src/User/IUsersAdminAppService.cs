/*
 * The contract behind the users-admin routes. Each read has a parameterless overload, which the
 * host calls when the request has no userId, and an overload taking a user id; both return
 * organization unit trees.
 */
using Volo.Abp.Application.Services;
using QuaviNia.XTime.Company.Organization.Admin.Dtos;

namespace QuaviNia.XTime.Company.User
{
    public interface IUsersAdminAppService : IApplicationService
    {
        Task<List<OrganizationUnitTreeDto>> GetCurrentUserOrganizationAsync();
        Task<List<OrganizationUnitTreeDto>> GetCurrentUserOrganizationAsync(Guid? userId);
        Task<List<OrganizationUnitTreeDto>> GetCurrentUserJoinedOrganizationAsync();
        Task<List<OrganizationUnitTreeDto>> GetCurrentUserJoinedOrganizationAsync(Guid? userId);
    }
}
