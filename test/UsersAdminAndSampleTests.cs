/*
 * Tests the current-user organization routes and the sample routes against a fixed setup of two
 * users and three units. Each test reads the same layout, checking both a user's own view and the
 * view of another user named by userId.
 */
namespace QuaviNia.XTime.Company.Tests
{
    public class UsersAdminAndSampleTests : IDisposable
    {
        private const string Users = "/api/app/users-admin/current-user-";
        private readonly Api _api = new Api();
        private readonly IdentityUser _ann = NewUser("ann"), _bob = NewUser("bob");

        // Ann is in Head and in Sales under it; Bob is only in Sales.
        public UsersAdminAndSampleTests()
        {
            _api.Add(_ann, _bob);
            // Result and Wait block here because a constructor cannot await; Branch gets no
            // members.
            string head = _api.Create("Head").Result;
            _api.Create("Branch").Wait();
            foreach (string unit in new[] { head, _api.Create("Sales", head).Result })
            {
                _api.Send(Post, Units + "/members", new { id = unit, userIds = unit == head ? new[] { _ann.Id } : new[] { _ann.Id, _bob.Id } }).Wait();
            }
        }

        [Fact]
        public async Task Organization_IsTheUsersUnitsAsATree()
        {
            // Ann's own call and Bob's call naming Ann by userId give the same tree, so userId
            // overrides the signed-in user.
            foreach (var tree in new[] { await _api.Get(Users + "organization", user: _ann.Id), await _api.Get($"{Users}organization?userId={_ann.Id}", user: _bob.Id) })
            {
                Assert.Equal(new[] { "Head" }, Values(tree, "displayName"));
                Assert.Equal(new[] { "Sales" }, Values(tree[0].GetProperty("treeChildren"), "displayName"));
            }
            // Bob belongs to Sales but not Head, so Sales appears as a root by itself.
            Assert.Equal(new[] { "Sales" }, Values(await _api.Get(Users + "organization", user: _bob.Id), "displayName"));
        }

        [Fact]
        public async Task JoinedOrganization_IsTheUsersUnitsAsAList()
        {
            Assert.Equal(new[] { "Head", "Sales" }, Values(await _api.Get(Users + "joined-organization", user: _ann.Id), "displayName"));
            Assert.Equal(new[] { "Head", "Sales" }, Values(await _api.Get($"{Users}joined-organization?userId={_ann.Id}", user: _bob.Id), "displayName"));
        }

        [Fact]
        public async Task UsersAdmin_RefusesAnonymousAndAnEmptyUserId()
        {
            foreach (string route in new[] { "organization", "joined-organization" })
            {
                await _api.Get(Users + route, Unauthorized);
                // A signed-in caller passing the empty Guid is refused with an error naming
                // userId.
                Assert.Contains("userId", (await _api.Get($"{Users}{route}?userId={Guid.Empty}", Forbidden, _ann.Id)).ToString());
            }
        }

        [Fact]
        public async Task Sample_Answers42_TheAuthorizedOneOnlyToASignedInUser()
        {
            Assert.Equal(42, (await _api.Get("/api/app/sample")).GetProperty("value").GetInt32());
            Assert.Equal(42, (await _api.Get("/api/app/sample/authorized", user: _ann.Id)).GetProperty("value").GetInt32());
            // Without a user the authorized route answers Unauthorized.
            await _api.Get("/api/app/sample/authorized", Unauthorized);
        }

        public void Dispose() => _api.Dispose();
    }
}
