/*
 * Demonstration service that returns a fixed DTO whose Value is 42, once without any requirement
 * and once only to authorized callers.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;

namespace QuaviNia.XTime.Company.Samples
{
    /* Inherit your application services from CompanyAppService
     * or from any other built-in app service types.
     */
    public class SampleAppService : CompanyAppService, ISampleAppService
    {
        /// <summary>
        /// Builds the result synchronously and wraps it in a completed task, so nothing is awaited.
        /// </summary>
        public Task<SampleDto> GetAsync()
        {
            return Task.FromResult(
                new SampleDto
                {
                    Value = 42
                }
            );
        }

        /// <summary>
        /// The only difference from GetAsync is that the caller must be authenticated.
        /// </summary>
        [Authorize]
        public Task<SampleDto> GetAuthorizedAsync()
        {
            return Task.FromResult(
                new SampleDto
                {
                    Value = 42
                }
            );
        }
    }
}
