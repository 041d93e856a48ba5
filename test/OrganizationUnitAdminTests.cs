/*
 * Tests the organization unit admin routes through an Api instance, building units and users and
 * then reading them back through the list, tree, role and member routes. Tree seeds the three-unit
 * layout whose codes later assertions depend on. Refusals are checked by passing the expected
 * status, such as Forbidden or NotFound, to Send or Get.
 */
namespace QuaviNia.XTime.Company.Tests
{
    public class OrganizationUnitAdminTests : IDisposable
    {
        private readonly Api _api = new Api();

        /// <summary>
        /// Head and Branch are roots and Sales sits under Head, so creating them in this order
        /// yields codes 00001, 00001.00001 and 00002; the returned value is Head's id.
        /// </summary>
        private async Task<string> Tree()
        {
            string head = await _api.Create("Head");
            await _api.Create("Sales", head);
            await _api.Create("Branch");
            return head;
        }

        [Fact]
        public async Task Create_GivesCodesByLevel_AndRefusesMissingParentOrSiblingName()
        {
            string head = await Tree();
            // Codes are five-digit counters per level joined by dots, a child taking its parent's
            // code as prefix.
            Assert.Equal(new[] { "00001", "00001.00001", "00002" }, Values(await _api.Get(Units + "/list-all"), "code"));
            string error = (await _api.Send(Post, Units, new { displayName = "X", parentId = Guid.NewGuid() }, Forbidden)).ToString();
            Assert.Contains("ParentId", error);
            // Sales already exists under Head, so the same name among siblings is refused.
            await _api.Send(Post, Units, new { displayName = "Sales", parentId = head }, Forbidden);
        }

        [Fact]
        public async Task Rename_ReturnsTheUnit_AndRefusesUnknownIdOrSiblingName()
        {
            string head = await Tree();
            Assert.Equal("Main", (await _api.Send(Put, $"{Units}/{head}", new { displayName = "Main" })).GetProperty("displayName").GetString());
            // Branch is Head's root-level sibling, so this rename collides and is refused; an
            // unknown id is refused as Forbidden too.
            await _api.Send(Put, $"{Units}/{head}", new { displayName = "Branch" }, Forbidden);
            await _api.Send(Put, $"{Units}/{Guid.NewGuid()}", new { displayName = "X" }, Forbidden);
        }

        [Fact]
        public async Task Delete_TakesTheUnitsUnderIt_AndTheirMembers()
        {
            IdentityUser ann = NewUser("ann");
            _api.Add(ann);
            string head = await Tree();
            // Team is a second child of Head holding Ann, so the delete below must reach it and
            // her membership.
            await _api.Send(Post, Units + "/members", new { id = await _api.Create("Team", head), userIds = new[] { ann.Id } });
            await _api.Send(Delete, $"{Units}/{head}");
            Assert.Equal(new[] { "Branch" }, Values(await _api.Get(Units + "/list-all"), "displayName"));
            // Ann's joined list is empty, so her membership went with the unit.
            Assert.Empty((await _api.Get("/api/app/users-admin/current-user-joined-organization", user: ann.Id)).EnumerateArray());
            await _api.Send(Delete, $"{Units}/{head}", status: Forbidden);
        }

        [Fact]
        public async Task Lists_ApplyTheFilter_AndNestTheTreeByCode()
        {
            await Tree();
            // Of Head, Sales and Branch only Head and Sales contain e, so totalCount is 2 while
            // SkipCount=1 leaves one item.
            var page = await _api.Get(Units + "?Filter=e&SkipCount=1");
            Assert.Equal(2, page.GetProperty("totalCount").GetInt32());
            Assert.Single(Values(page.GetProperty("items"), "displayName"), name => name.Contains('e'));
            // Only roots appear at the top level; Sales comes back nested under Head.
            var tree = (await _api.Get(Units + "/tree-list-all")).EnumerateArray().ToDictionary(x => x.GetProperty("displayName").GetString());
            Assert.Equal(new[] { "Branch", "Head" }, tree.Keys.Order());
            Assert.Equal(new[] { "Sales" }, Values(tree["Head"].GetProperty("treeChildren"), "displayName"));
        }

        [Fact]
        public async Task Roles_AreAddedShownPagedSortedAndRemoved()
        {
            IdentityRole admin = new IdentityRole { Id = Guid.NewGuid(), Name = "admin" }, clerk = new IdentityRole { Id = Guid.NewGuid(), Name = "clerk" };
            _api.Add(admin, clerk);
            string head = await _api.Create("Head");
            await _api.Send(Post, Units + "/roles", new { id = head, roleIds = new[] { clerk.Id, admin.Id } });
            // Roles are added clerk first, yet the single get, rename result, list-all entry and
            // paged item all report them sorted by name.
            foreach (var unit in new[] { await _api.Get($"{Units}/{head}"), await _api.Send(Put, $"{Units}/{head}", new { displayName = "Main" }), (await _api.Get(Units + "/list-all"))[0], (await _api.Get(Units)).GetProperty("items")[0] })
            {
                Assert.Equal(new[] { "admin", "clerk" }, Values(unit.GetProperty("roles"), "name"));
            }
            // Sorting name desc with one result per page yields clerk, while totalCount still
            // counts both roles.
            var page = await _api.Get($"{Units}/roles?Id={head}&Sorting=name desc&MaxResultCount=1");
            Assert.Equal(2, page.GetProperty("totalCount").GetInt32());
            Assert.Equal(new[] { "clerk" }, Values(page.GetProperty("items"), "name"));
            await _api.Send(Delete, $"{Units}/{head}/role?roleId={clerk.Id}");
            Assert.Equal(new[] { "admin" }, Values((await _api.Get($"{Units}/roles?Id={head}")).GetProperty("items"), "name"));
            // A get on an unknown id answers NotFound, unlike the Forbidden of rename and delete.
            await _api.Get($"{Units}/{Guid.NewGuid()}", NotFound);
        }

        [Fact]
        public async Task Members_AreAddedFilteredPagedAndRemoved()
        {
            IdentityUser ann = NewUser("ann"), bob = NewUser("bob");
            _api.Add(ann, bob);
            string head = await _api.Create("Head");
            await _api.Send(Post, Units + "/members", new { id = head, userIds = new[] { bob.Id, ann.Id } });
            // Members added bob first still page as ann then bob, so skipping one leaves bob.
            var page = await _api.Get($"{Units}/members?Id={head}&SkipCount=1");
            Assert.Equal(2, page.GetProperty("totalCount").GetInt32());
            Assert.Equal(new[] { "bob" }, Values(page.GetProperty("items"), "userName"));
            Assert.Equal(new[] { "bob" }, Values((await _api.Get($"{Units}/members?Id={head}&Filter=bob@")).GetProperty("items"), "userName"));
            await _api.Send(Delete, $"{Units}/{head}/member?userId={bob.Id}");
            Assert.Equal(new[] { "ann" }, Values((await _api.Get($"{Units}/members?Id={head}")).GetProperty("items"), "userName"));
        }

        [Fact]
        public async Task Move_GivesTheUnitAndThoseUnderItNewCodes()
        {
            string head = await Tree();
            // Other becomes root 00003, and moving Head under it recodes Head to 00003.00001 and
            // Sales to 00003.00001.00001; list-all is ordered by code.
            await _api.Send(Put, $"{Units}/{head}/parent-id?parentId={await _api.Create("Other")}");
            Assert.Equal(new[] { "00002", "00003", "00003.00001", "00003.00001.00001" }, Values(await _api.Get(Units + "/list-all"), "code"));
            // With no parentId Head returns to the root and takes the next root code 00004 rather
            // than its old 00001.
            await _api.Send(Put, $"{Units}/{head}/parent-id");
            Assert.Equal(new[] { "00002", "00003", "00004", "00004.00001" }, Values(await _api.Get(Units + "/list-all"), "code"));
        }

        public void Dispose() => _api.Dispose();
    }
}
