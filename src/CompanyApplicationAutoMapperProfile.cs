/*
 * AutoMapper profile, picked up by CompanyApplicationModule through AddMaps, that declares the
 * organization-unit, role and user to DTO conversions used by the application services.
 */
using AutoMapper;
using Volo.Abp.Identity;
using QuaviNia.XTime.Company.Organization.Admin.Dtos;

namespace QuaviNia.XTime.Company
{
    public class CompanyApplicationAutoMapperProfile : Profile
    {
        public CompanyApplicationAutoMapperProfile()
        {
            // MemberList.Source makes configuration validation check that each source member has a
            // destination, rather than each destination member.
            CreateMap<OrganizationUnit, OrganizationUnitCreateResponseDto>(MemberList.Source);
            CreateMap<OrganizationUnit, OrganizationUnitWithDetailsDto>(MemberList.Source);

            CreateMap<OrganizationUnitRole, IdentityRoleDto>(MemberList.Source);
            CreateMap<IdentityRole, IdentityRoleDto>(MemberList.Source);
            CreateMap<IdentityUser, IdentityUserDto>(MemberList.Source);
        }
    }
}
