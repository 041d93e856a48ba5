/*
 * Runs the company application as a minimal ASP.NET Core host. It registers a header-based bearer
 * scheme, then builds and initializes the ABP module tree rooted at CompanyApplicationModule in
 * the same container. It maps routes under /api/app directly onto application service methods.
 * Each request passes the exception handler, then authentication and authorization, then an
 * endpoint filter that saves the unit of work after the handler returns.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Diagnostics;
using QuaviNia.XTime.Company;
using QuaviNia.XTime.Company.Organization;
using QuaviNia.XTime.Company.Organization.Admin.Dtos;
using QuaviNia.XTime.Company.Samples;
using QuaviNia.XTime.Company.User;
using Volo.Abp;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Uow;
using Volo.Abp.Users;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddAuthentication(UserIdBearerHandler.SchemeName)
    .AddScheme<AuthenticationSchemeOptions, UserIdBearerHandler>(UserIdBearerHandler.SchemeName, null);
builder.Services.AddAuthorization();
await builder.Services.AddApplicationAsync<CompanyApplicationModule>();

var app = builder.Build();
await app.Services.GetRequiredService<IAbpApplicationWithExternalServiceProvider>().InitializeAsync(app.Services);

// Errors as ABP answers them: the code's own exceptions 403, an entity not found 404, the rest 500.
app.UseExceptionHandler(errors => errors.Run(async context =>
{
    Exception exception = context.Features.Get<IExceptionHandlerFeature>()!.Error;
    // EntityNotFoundException is tested first, so that test wins for a type that matches both. The
    // exceptions in src/Exceptions implement IUserFriendlyException, which ABP derives from
    // IBusinessException, so they give 403.
    context.Response.StatusCode = exception is EntityNotFoundException ? 404 : exception is IBusinessException ? 403 : 500;
    // A 500 sends fixed text, so the exception's own message reaches the client only for 403 and
    // 404.
    string message = context.Response.StatusCode == 500 ? "An internal error occurred during your request!" : exception.Message;
    await context.Response.WriteAsJsonAsync(new { error = new { message } });
}));
app.UseAuthentication();
app.UseAuthorization();

// The unit of work of a request is saved when its service method ends without an error.
RouteGroupBuilder api = app.MapGroup("/api/app").AddEndpointFilter(async (context, next) =>
{
    object? result = await next(context);
    // The unit of work comes from the request scope, the same scope the service was resolved from,
    // so it saves that service's tracked changes. The result is returned only after the save, so a
    // failing save becomes an error response.
    await context.HttpContext.RequestServices.GetRequiredService<IUnitOfWork>().SaveChangesAsync();
    return result;
});

RouteGroupBuilder units = api.MapGroup("organization-unit-admin");
units.MapPost("", (IOrganizationUnitAdminAppService service, OrganizationUnitCreateDto input) => service.InsertAsync(input));
units.MapDelete("{id}", (IOrganizationUnitAdminAppService service, Guid id) => service.DeleteAsync(id));
units.MapPut("{id}", (IOrganizationUnitAdminAppService service, Guid id, OrganizationUnitUpdateDto input) => service.UpdateAsync(id, input));
units.MapGet("{id}", (IOrganizationUnitAdminAppService service, Guid id) => service.GetAsync(id));
// Minimal APIs read complex parameters from the body, so the paged DTOs are built from the query
// string by FromQuery instead.
units.MapGet("", (IOrganizationUnitAdminAppService service, HttpRequest request) => service.GetListAsync(FromQuery<OrganizationUnitPageRequest>(request)));
units.MapGet("list-all", (IOrganizationUnitAdminAppService service) => service.GetListAllAsync());
units.MapGet("tree-list-all", (IOrganizationUnitAdminAppService service) => service.GetTreeListAllAsync());
units.MapGet("roles", (IOrganizationUnitAdminAppService service, HttpRequest request) => service.GetRolesAsync(FromQuery<OrganizationRolesPageRequestDto>(request)));
units.MapGet("members", (IOrganizationUnitAdminAppService service, HttpRequest request) => service.GetMembersAsync(FromQuery<OrganizationUsersPageRequestDto>(request)));
units.MapPost("roles", (IOrganizationUnitAdminAppService service, OrganizationUnitRoleCreateRequestDto input) => service.AddRolesAsync(input));
units.MapPost("members", (IOrganizationUnitAdminAppService service, OrganizationUnitUsersCreateRequest input) => service.AddMembersAsync(input));
// parentId is an optional query value, and leaving it out passes null.
units.MapPut("{id}/parent-id", (IOrganizationUnitAdminAppService service, Guid id, Guid? parentId) => service.UpdateParentIdAsync(id, parentId));
units.MapDelete("{id}/member", (IOrganizationUnitAdminAppService service, Guid id, Guid userId) => service.RemoveMemberAsync(id, userId));
units.MapDelete("{id}/role", (IOrganizationUnitAdminAppService service, Guid id, Guid roleId) => service.RemoveRoleAsync(id, roleId));

// Only this group and sample/authorized require a signed-in user. An anonymous request there gets
// 401 from the bearer scheme's challenge.
RouteGroupBuilder users = api.MapGroup("users-admin").RequireAuthorization();
// A missing userId selects the parameterless overload.
users.MapGet("current-user-organization", (IUsersAdminAppService service, Guid? userId) =>
    userId == null ? service.GetCurrentUserOrganizationAsync() : service.GetCurrentUserOrganizationAsync(userId));
users.MapGet("current-user-joined-organization", (IUsersAdminAppService service, Guid? userId) =>
    userId == null ? service.GetCurrentUserJoinedOrganizationAsync() : service.GetCurrentUserJoinedOrganizationAsync(userId));

api.MapGet("sample", (ISampleAppService service) => service.GetAsync());
api.MapGet("sample/authorized", (ISampleAppService service) => service.GetAuthorizedAsync()).RequireAuthorization();

app.Run();

// Turns the query into a JSON object of strings and deserializes it with web options, which match
// names case-insensitively and read numbers from strings. For example,
// ?skipCount=20&maxResultCount=5 gives SkipCount 20 and MaxResultCount 5. Keys left out keep their
// defaults, a repeated key arrives joined by commas, and an unparsable number throws, which is
// answered with 500.
static T FromQuery<T>(HttpRequest request) =>
    JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(request.Query.ToDictionary(q => q.Key, q => q.Value.ToString())), JsonSerializerOptions.Web)!;
