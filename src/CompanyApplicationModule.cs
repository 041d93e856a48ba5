/*
 * ABP module that wires the application layer onto the domain and contracts modules and registers
 * this assembly's AutoMapper profiles under its own mapper context.
 */
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Application;
using Volo.Abp.AutoMapper;
using Volo.Abp.Modularity;

namespace QuaviNia.XTime.Company
{
    [DependsOn(typeof(CompanyDomainModule), typeof(CompanyApplicationContractsModule), typeof(AbpDddApplicationModule), typeof(AbpAutoMapperModule))]
    public class CompanyApplicationModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.AddAutoMapperObjectMapper<CompanyApplicationModule>();
            // Passing false adds the profiles found in this assembly without having ABP validate
            // the mapping configuration, so MemberList.Source gaps are not checked here.
            Configure<AbpAutoMapperOptions>(options => { options.AddMaps<CompanyApplicationModule>(false); });
        }
    }
}
