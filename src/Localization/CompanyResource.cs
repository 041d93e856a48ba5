/*
 * An empty class with no members, so only its Type can be used.
 */
namespace QuaviNia.XTime.Company.Localization
{
    public class CompanyResource
    {
    }
}
