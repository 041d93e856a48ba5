/*
 * An ABP module for the domain layer; DependsOn makes ABP load the identity domain module first.
 */
using Volo.Abp.Identity;
using Volo.Abp.Modularity;

namespace QuaviNia.XTime.Company
{
    [DependsOn(typeof(AbpIdentityDomainModule))]
    public class CompanyDomainModule : AbpModule
    {
    }
}
