/*
 * Two sample reads, and the host maps the second to a route that requires sign-in.
 */
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Company.Samples
{
    public interface ISampleAppService : IApplicationService
    {
        Task<SampleDto> GetAsync();
        Task<SampleDto> GetAuthorizedAsync();
    }
}
