/*
 * Test helper that runs the host in memory through WebApplicationFactory, with its own SQLite file
 * for each instance. Add seeds entities straight into the database. Send issues JSON requests,
 * asserts the status code, and parses the reply. Create posts a unit and recovers its id from
 * list-all. Disposing the instance stops the host.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace QuaviNia.XTime.Company.Tests
{
    public sealed class Api : IDisposable
    {
        public const string Units = "/api/app/organization-unit-admin";

        /// <summary>
        /// Path.GetTempFileName creates an empty file, and the identity module builds the tables in
        /// it at start-up, so each Api instance starts with its own empty data.
        /// </summary>
        private readonly WebApplicationFactory<Program> _factory = new WebApplicationFactory<Program>()
            .WithWebHostBuilder(builder => builder.UseSetting("ConnectionStrings:Default", $"Data Source={Path.GetTempFileName()}"));

        /// <summary>
        /// The save goes through a fresh scope, bypassing HTTP and the unit-of-work filter, so the
        /// rows exist before any request is sent.
        /// </summary>
        public void Add(params object[] entities)
        {
            using IServiceScope scope = _factory.Services.CreateScope();
            IdentityDbContext dbContext = scope.ServiceProvider.GetRequiredService<IdentityDbContext>();
            dbContext.AddRange(entities);
            dbContext.SaveChanges();
        }

        public async Task<JsonElement> Send(HttpMethod method, string url, object body = null, HttpStatusCode status = HttpStatusCode.OK, Guid? user = null)
        {
            var request = new HttpRequestMessage(method, url) { Content = body == null ? null : JsonContent.Create(body) };
            request.Headers.TryAddWithoutValidation("Authorization", user == null ? null : $"Bearer {user}");
            HttpResponseMessage response = await _factory.CreateClient().SendAsync(request);
            Assert.Equal(status, response.StatusCode);
            string text = await response.Content.ReadAsStringAsync();
            // Methods that return only a Task send an empty body, which gives a default
            // JsonElement whose ValueKind is Undefined.
            return text.Length == 0 ? default : JsonDocument.Parse(text).RootElement;
        }

        public Task<JsonElement> Get(string url, HttpStatusCode status = HttpStatusCode.OK, Guid? user = null) => Send(HttpMethod.Get, url, null, status, user);

        public async Task<string> Create(string name, string parentId = null)
        {
            await Send(HttpMethod.Post, Units, new { displayName = name, parentId });
            // Single throws if two units share the name, so each test must give its units distinct
            // display names.
            return (await Get(Units + "/list-all")).EnumerateArray().Single(x => x.GetProperty("displayName").GetString() == name).GetProperty("id").GetString();
        }

        public static IdentityUser NewUser(string name) => new IdentityUser { Id = Guid.NewGuid(), UserName = name, Email = name + "@example.com" };

        // The values of one property of a list's items, sorted.
        public static IEnumerable<string> Values(JsonElement list, string name) => list.EnumerateArray().Select(x => x.GetProperty(name).ToString()).Order();

        public void Dispose() => _factory.Dispose();
    }
}
