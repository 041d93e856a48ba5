/*
 * Base constructor that sets the localizer of every derived application service to CompanyResource
 * and its object mapper to the CompanyApplicationModule context.
 */
using QuaviNia.XTime.Company.Localization;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Company
{
    /* Inherit your application services from this class.
     */
    public abstract class CompanyAppService : ApplicationService
    {
        protected CompanyAppService()
        {
            LocalizationResource = typeof(CompanyResource);
            ObjectMapperContext = typeof(CompanyApplicationModule);
        }
    }
}
