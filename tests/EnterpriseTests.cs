/*
 * Exercises the federation server admin's enterprise mode: opening the authentication service,
 * looking up users, groups and domains, reporting failures through a notice list, and finding
 * orphaned identifiers. Each test gets admins from the fixture and calls OpenEnterprise before any
 * lookup. Results are checked by reading the last entry of the notices list the admin was given.
 * The orphan test runs two StandInServer instances over one store, so objects made under the first
 * directory outlive users that the second server no longer knows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendeVel.Platform.FedServer;
using Xunit;

namespace FendeVel.Tests
{
    /// <summary>
    /// IClassFixture has xUnit build one AdminServer and share it across every test in this class.
    /// </summary>
    public class EnterpriseTests : IClassFixture<AdminServer>
    {
        private readonly AdminServer mServer;

        public EnterpriseTests(AdminServer server)
        {
            mServer = server;
        }

        [Fact]
        public void AuthenticationServiceLookups()
        {
            var notices = new List<FSNotifyChangeArgs>();
            // Every message this admin raises is appended to notices; later asserts read its last
            // entry.
            FedServerAdmin admin = mServer.Admin("ann", "ann1", notices);
            admin.OpenEnterprise();
            Assert.True(admin.IsEnterprise);
            Assert.Equal("ann", admin.Identity.Name);
            Assert.False(admin.IsAdministratorAuthServer);

            // Lookups ignore the case of the input: an upper-case name finds the user, and a
            // lower-case domain query returns the stored upper-case name.
            Assert.Equal("S-1", admin.FindUser("BOSS").ID);
            Assert.Equal("boss", admin.FindUserByID("S-1").Name);
            Assert.True(admin.FindGroup("ANALYSTS").IsGroup);
            Assert.Equal("ORA", admin.FindDomain("ora").Name);
            Assert.Equal(new[] { "CORP", "ORA" }, admin.GetDomainList().Select(d => d.Name));
            // A partial name lists matching users, a trailing * lists groups with that start, and
            // an empty pattern returns only entries whose IsGroup is true.
            Assert.Equal(new[] { "ann" }, admin.ListUsers("an").Select(u => u.Name));
            Assert.Equal(new[] { "ADMINS", "ANALYSTS" }, admin.ListGroups("A*").Select(u => u.Name));
            Assert.All(admin.ListGroups(""), g => Assert.True(g.IsGroup));

            // The non-administrator sees no external accounts. Once an administrator admin calls
            // AlterServer with a key as the third argument, exactly one account appears, owned by
            // the first admin's user in the ORA domain.
            Assert.Empty(admin.GetExternalAccountList());
            FedServerAdmin boss = mServer.Admin();
            boss.OpenEnterprise();
            Assert.True(boss.IsAdministratorAuthServer);
            boss.AlterServer(null, null, "orakey");
            ExternalAccount account = boss.GetExternalAccountList().Single();
            Assert.Equal(("ann", "ORA", "scott"), (account.Owner, account.Domain, account.UserID));

            // A failed lookup returns null rather than throwing, and posts an AuthServer notice
            // that names the missing user.
            Assert.Null(admin.FindUser("nobody"));
            Assert.Contains("nobody", notices.Last().Message);
            Assert.Equal(DataHubAction.AuthServer, notices.Last().Action);
            int count = notices.Count;
            // With IomInfoSuppress set, an empty result adds no notice, so the count taken just
            // before stays the same.
            admin.IomInfoSuppress = true;
            Assert.Empty(admin.ListUsers("zzz"));
            Assert.Equal(count, notices.Count);

            // After CloseEnterprise, lookups give null or empty results instead of failing.
            admin.CloseEnterprise();
            Assert.False(admin.IsEnterprise);
            Assert.Null(admin.FindUser("boss"));
            Assert.Empty(admin.GetDomainList());
        }

        [Fact]
        public void AuthenticationServiceThatCannotOpen()
        {
            var notices = new List<FSNotifyChangeArgs>();
            FedServerAdmin admin = mServer.Admin("ann", "ann1", notices);
            // With a wrong password, OpenEnterprise leaves IsEnterprise false and posts a notice
            // with a fixed prefix that carries the user as User=...
            admin.Credentials = new Credentials("ann", "wrong");
            admin.OpenEnterprise();
            Assert.False(admin.IsEnterprise);
            Assert.StartsWith("Can't open the Authentication Service.", notices.Last().Message);
            Assert.Contains("User=ann", notices.Last().Message);

            admin.Credentials = new Credentials("ann", "ann1");
            // With correct credentials but port 1, the open still fails and the notice reports the
            // port, so both settings are read when the open is attempted.
            admin.Port = 1;
            admin.OpenEnterprise();
            Assert.False(admin.IsEnterprise);
            Assert.Contains("Port=1", notices.Last().Message);
        }

        [Fact]
        public void OrphanedIdentifiersAreFoundDroppedAndTransferred()
        {
            // Two extra CORP users with IDs S-9 and S-8 are spliced in at the front of the users
            // array in the directory JSON.
            string directory = StandInServer.Directory.Replace("\"users\": [", "\"users\": [\n { \"name\": \"temp\", \"id\": \"S-9\", \"domain\": \"CORP\", \"accountId\": \"temp\", \"password\": \"t\", \"administrator\": false, \"groups\": [] },\n { \"name\": \"gone\", \"id\": \"S-8\", \"domain\": \"CORP\", \"accountId\": \"gone\", \"password\": \"g\", \"administrator\": false, \"groups\": [] },");
            string store;
            // An eight-character suffix from a new Guid keeps this test's object names apart from
            // others in the store.
            string id = Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var before = new StandInServer(directory))
            {
                // The store is kept so that a second server can reopen the same data after this
                // one is disposed.
                store = before.Store;
                var admin = new FedServerAdmin { Server = "localhost", Port = before.Port };
                admin.Open(new Credentials("boss", "b0ss"));
                Assert.True(admin.Create(new DataService("os" + id, ServiceType.ORACLE)));
                // Each added user creates a data source on the new service and grants another user
                // rights on both, so both IDs end up owning objects and privileges.
                foreach (string user in new[] { "temp", "gone" })
                {
                    var owner = new FedServerAdmin { Server = "localhost", Port = before.Port };
                    owner.Open(new Credentials(user, user.Substring(0, 1)));
                    Assert.True(owner.Create(new DataSource(user + id) { DataServiceName = "os" + id }));
                    owner.Execute($"GRANT CONNECT ON DSN \"{user + id}\" TO \"ann\"");
                    owner.Execute($"GRANT SELECT ON DATA SERVICE \"os{id}\" TO \"ann\"");
                }
            }

            // The second server is started from the saved store without the modified directory;
            // the asserts below show the two added IDs are then unknown.
            using (var after = new StandInServer(null, store))
            {
                var admin = new FedServerAdmin { Server = "localhost", Port = after.Port };
                admin.Open(new Credentials("system", "sys"));
                FSNotifyChangeArgs args;
                // Orphan detection depends on the enterprise connection: it returns nothing before
                // OpenEnterprise and both added IDs after it.
                Assert.Empty(admin.GetOrphanedIdentifiers(out args));
                admin.OpenEnterprise();
                Assert.Equal(new[] { "S-8", "S-9" }, admin.GetOrphanedIdentifiers(out args).OrderBy(i => i));
                Assert.Equal(new[] { "gone" + id, "temp" + id }, admin.GetOrphanedDsns(out args).Select(d => d.Name).OrderBy(n => n));
                Assert.Equal(new[] { (ItemType.DataSource, "gone" + id), (ItemType.DataService, "os" + id), (ItemType.DataSource, "temp" + id) },
                    admin.GetOrphanedPrivileges(out args).Select(p => (p.EntityType, p.EntityName)).OrderBy(p => p.EntityName));

                // Dropping S-8 removes what it owned. Transferring S-9 to the administrator name,
                // padded with spaces that end up trimmed, moves ownership. A second drop of S-8
                // returns false because the ID is already gone.
                Assert.True(admin.DropAuthorizationID("S-8", out args));
                Assert.True(admin.TransferAuthorizationID("S-9", " boss ", out args));
                Assert.False(admin.DropAuthorizationID("S-8", out args));
                Assert.Empty(admin.GetOrphanedIdentifiers(out args));
                Assert.Empty(admin.GetOrphanedDsns(out args));
                Assert.Empty(admin.GetOrphanedPrivileges(out args));
                // LoadDataSource reloads the list, so FindDataSource sees both the drop and the
                // transfer.
                Assert.True(admin.LoadDataSource());
                Assert.Null(admin.FindDataSource("gone" + id));
                Assert.Equal("boss", admin.FindDataSource("temp" + id).Owner);
            }
        }
    }
}
