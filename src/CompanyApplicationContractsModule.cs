/*
 * An ABP module for the contracts layer, with no configuration of its own.
 */
using Volo.Abp.Modularity;

namespace QuaviNia.XTime.Company
{
    public class CompanyApplicationContractsModule : AbpModule
    {
    }
}
