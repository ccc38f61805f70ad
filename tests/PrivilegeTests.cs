/*
 * Integration tests for privilege administration. Each test issues GRANT, DENY and REVOKE
 * statements through an admin connection, then reads privileges back per entity and grantee, in
 * explicit or effective form, and checks their types, statuses, source grantee and object level.
 * Results and errors are read from a shared notice list, and only its last entry is inspected, so
 * every check must directly follow the call it verifies. The constructor creates a data service,
 * catalog, schema and DSN with a random suffix, so each test works on its own objects.
 * SubmitPrivilege and SubmitPrivilegeAll are checked for the statements they send, how item
 * statuses move, and rollback on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendeVel.Platform.FedServer;
using Xunit;

namespace FendeVel.Tests
{
    /// <summary>
    /// xUnit shares one AdminServer across the whole class but runs the constructor once per test,
    /// so the objects created below are never shared between tests.
    /// </summary>
    public class PrivilegeTests : IClassFixture<AdminServer>
    {
        private readonly AdminServer mServer;
        private readonly FedServerAdmin mAdmin;
        /// <summary>
        /// Handed to server.Admin and read after each call; the helpers only look at the last
        /// entry.
        /// </summary>
        private readonly List<FSNotifyChangeArgs> mNotices = new List<FSNotifyChangeArgs>();
        private readonly string mService, mCatalog, mSchema, mDsn;

        public PrivilegeTests(AdminServer server)
        {
            mServer = server;
            mAdmin = server.Admin("system", "sys", mNotices);
            mAdmin.OpenEnterprise();
            // The "N" format gives 32 hex digits without hyphens, and the first 8 become the
            // suffix, e.g. "ps" + "1a2b3c4d".
            string id = Guid.NewGuid().ToString("N").Substring(0, 8);
            mService = "ps" + id;
            mCatalog = "pc" + id;
            mSchema = "pk" + id;
            mDsn = "pd" + id;
            // Creation order follows the references: catalog and DSN name the service, and the
            // schema names the catalog.
            Assert.True(mAdmin.Create(new DataService(mService, ServiceType.ORACLE)));
            Assert.True(mAdmin.Create(new Catalog(mCatalog) { DataServiceName = mService }));
            Assert.True(mAdmin.Create(new Schema(mSchema) { CatalogName = mCatalog }));
            Assert.True(mAdmin.Create(new DataSource(mDsn) { DataServiceName = mService }));
        }

        /// <summary>
        /// Fails the test with the server's own message when the last notice reports failure.
        /// </summary>
        private void Sql(string sql)
        {
            mAdmin.Execute(sql);
            Assert.True(mNotices.Last().Success, mNotices.Last().Message);
        }

        /// <summary>
        /// The Privilege comes back as the Item of the last notice, not as a return value;
        /// effective=true asks for the resolved view that includes group grants.
        /// </summary>
        private Privilege For(DataHubItem entity, string grantee, bool effective = false)
        {
            mAdmin.GetPrivilegeFor(entity, new User(grantee), effective);
            Assert.True(mNotices.Last().Success, mNotices.Last().Message);
            return (Privilege)mNotices.Last().Item;
        }

        [Fact]
        public void ExplicitGranteeAndEffectivePrivileges()
        {
            Sql($"GRANT TRACE ON SERVER TO \"ann\"");
            Sql($"GRANT SELECT,INSERT ON DATA SERVICE \"{mService}\" TO \"ann\"");
            Sql($"DENY INSERT ON CATALOG \"{mCatalog}\" TO \"ann\"");
            Sql($"GRANT UPDATE ON SCHEMA \"{mCatalog}\".\"{mSchema}\" TO \"ANALYSTS\"");
            Sql($"GRANT CONNECT ON DSN \"{mDsn}\" TO \"ann\"");

            // With a null grantee, the items for every grantee arrive in Tag instead of Item, and
            // only Direct ones are the grants made on the service itself.
            mAdmin.GetPrivilegeFor(mAdmin.FindDataService(mService), null);
            var items = (IList<PrivilegeItem>)mNotices.Last().Tag;
            items = items.Where(i => i.Status == PrivilegeStatus.Direct).ToList();
            Assert.Equal(new[] { "INSERT", "SELECT" }, items.Select(i => i.PrivilegeNameName).OrderBy(n => n));
            // The grantor is SYSTEM because the admin connection was opened as "system".
            Assert.All(items, i => Assert.Equal(("ann", "SYSTEM"), (i.Grantee, i.Grantor)));

            // Passing the admin object as the entity queries server-level privileges.
            Privilege server = For(mAdmin, "ann");
            Assert.Equal(ItemType.FedServerConnect, server.EntityType);
            Assert.Equal(PrivilegeType.Grant, server.Get(PrivilegeName.Trace));

            Privilege catalog = For(mAdmin.FindCatalog(mCatalog), "ann");
            Assert.Equal(PrivilegeType.Deny, catalog.Get(PrivilegeName.Insert));
            Assert.Equal(PrivilegeStatus.Direct, catalog.PrivilegeItems[PrivilegeName.Insert].Status);
            // SELECT granted on the data service appears on the catalog as Inherited, while the
            // catalog's own DENY INSERT is Direct.
            Assert.Equal((PrivilegeType.Grant, PrivilegeStatus.Inherited), (catalog.Get(PrivilegeName.Select), catalog.PrivilegeItems[PrivilegeName.Select].Status));

            Privilege effective = For(mAdmin.FindSchema(mCatalog, mSchema), "ann", true);
            PrivilegeItem update = effective.PrivilegeItems[PrivilegeName.Update];
            // UPDATE was only granted to ANALYSTS on the schema, so ann's effective UPDATE is
            // credited to that group at object level 3.
            Assert.Equal((PrivilegeType.Grant, "ANALYSTS", "GROUP", 3), (update.PrivilegeType, update.SourceGrantee, update.SourceGranteeType, update.SourceObjectLevel));
            Assert.Equal(PrivilegeType.Grant, effective.Get(PrivilegeName.Select));
            // The explicit view of the same schema shows no UPDATE for ann, because the grant went
            // to the group.
            Assert.Equal(PrivilegeType.None, For(mAdmin.FindSchema(mCatalog, mSchema), "ann").Get(PrivilegeName.Update));

            Assert.Equal(PrivilegeType.Grant, For(mAdmin.FindDataSource(mDsn), "ann").Get(PrivilegeName.Connect));
            Assert.Equal(PrivilegeType.Grant, For(mAdmin.FindDataSource(mDsn), "ann", true).Get(PrivilegeName.Connect));
        }

        [Fact]
        public void EffectiveDenyWinsThenNearestSource()
        {
            // UPDATE is denied to ann and granted to the group on the same service; DELETE is set
            // the other way round.
            Sql($"DENY UPDATE ON DATA SERVICE \"{mService}\" TO \"ann\"");
            Sql($"GRANT UPDATE ON DATA SERVICE \"{mService}\" TO \"ANALYSTS\"");
            Sql($"GRANT DELETE ON DATA SERVICE \"{mService}\" TO \"ann\"");
            Sql($"DENY DELETE ON DATA SERVICE \"{mService}\" TO \"ANALYSTS\"");
            // SELECT is granted to ann on the service but to ANALYSTS on the catalog; INSERT goes
            // to both on the catalog.
            Sql($"GRANT SELECT ON DATA SERVICE \"{mService}\" TO \"ann\"");
            Sql($"GRANT SELECT ON CATALOG \"{mCatalog}\" TO \"ANALYSTS\"");
            Sql($"GRANT INSERT ON CATALOG \"{mCatalog}\" TO \"ANALYSTS\"");
            Sql($"GRANT INSERT ON CATALOG \"{mCatalog}\" TO \"ann\"");

            Privilege effective = For(mAdmin.FindCatalog(mCatalog), "ann", true);
            // A deny from either ann or the group wins over a grant at the same level, whichever
            // side holds it.
            Assert.Equal((PrivilegeType.Deny, PrivilegeType.Deny), (effective.Get(PrivilegeName.Update), effective.Get(PrivilegeName.Delete)));
            PrivilegeItem select = effective.PrivilegeItems[PrivilegeName.Select];
            // The group's catalog grant (level 2) is nearer than ann's service grant, so it is
            // reported as the source.
            Assert.Equal(("ANALYSTS", 2), (select.SourceGrantee, select.SourceObjectLevel));
            PrivilegeItem insert = effective.PrivilegeItems[PrivilegeName.Insert];
            // When both sources are at level 2, the user ann is reported ahead of the group.
            Assert.Equal(("ann", 2), (insert.SourceGrantee, insert.SourceObjectLevel));
        }

        [Fact]
        public void SubmitSendsRevokeGrantAndDenyPasses()
        {
            Sql($"GRANT SELECT,INSERT ON DATA SERVICE \"{mService}\" TO \"ann\"");
            Privilege privilege = For(mAdmin.FindDataService(mService), "ann");
            // One edit per action: revoke SELECT, grant DELETE, deny UPDATE.
            privilege.PrivilegeItems[PrivilegeName.Select].PrivilegeType = PrivilegeType.None;
            privilege.PrivilegeItems[PrivilegeName.Delete].PrivilegeType = PrivilegeType.Grant;
            privilege.PrivilegeItems[PrivilegeName.Update].PrivilegeType = PrivilegeType.Deny;
            var sent = new List<string>();
            // Keeps only the first five words, upper-cased, so object names and the grantee drop
            // out of the comparison.
            mAdmin.NotifyChange += (sender, args) => sent.Add(string.Join(" ", args.Content.ToUpper().Split(' ').Take(5)));
            Assert.True(mAdmin.SubmitPrivilege(privilege));
            // Each change is sent as its own statement, in revoke, grant, deny order.
            Assert.Equal(new[] { "REVOKE SELECT ON DATA SERVICE", "GRANT DELETE ON DATA SERVICE", "DENY UPDATE ON DATA SERVICE" }, sent);
            Assert.Equal(0, privilege.CountChanged);
            // After success, the revoked item becomes Default and the others Direct; the second
            // submit has nothing changed and returns false.
            Assert.Equal((PrivilegeStatus.Default, PrivilegeStatus.Direct, PrivilegeStatus.Direct), (privilege.PrivilegeItems[PrivilegeName.Select].Status,
                privilege.PrivilegeItems[PrivilegeName.Delete].Status, privilege.PrivilegeItems[PrivilegeName.Update].Status));
            Assert.False(mAdmin.SubmitPrivilege(privilege));

            Privilege reloaded = For(mAdmin.FindDataService(mService), "ann");
            // INSERT was never edited and keeps its earlier grant.
            Assert.Equal((PrivilegeType.None, PrivilegeType.Grant, PrivilegeType.Deny, PrivilegeType.Grant),
                (reloaded.Get(PrivilegeName.Select), reloaded.Get(PrivilegeName.Delete), reloaded.Get(PrivilegeName.Update), reloaded.Get(PrivilegeName.Insert)));
        }

        [Fact]
        public void StatusMovesOnSuccessAndRevertsOnFailure()
        {
            Sql($"GRANT SELECT ON DATA SERVICE \"{mService}\" TO \"ann\"");
            Privilege catalog = For(mAdmin.FindCatalog(mCatalog), "ann");
            PrivilegeItem select = catalog.PrivilegeItems[PrivilegeName.Select];
            // Changing only the status marks an item changed; the inherited SELECT is then
            // overridden at catalog level.
            select.Status = PrivilegeStatus.AboutToOverride;
            Assert.True(select.Changed);
            PrivilegeItem insert = catalog.PrivilegeItems[PrivilegeName.Insert];
            insert.PrivilegeType = PrivilegeType.Deny;
            insert.Status = PrivilegeStatus.AboutToOverride;
            Assert.True(mAdmin.SubmitPrivilege(catalog));
            Assert.Equal((PrivilegeStatus.Overridden, PrivilegeStatus.Overridden), (select.Status, insert.Status));

            Privilege dsn = For(mAdmin.FindDataSource(mDsn), "ann");
            // The DSN is dropped after its privilege was read, so the submit below fails.
            mAdmin.Execute($"DROP DSN \"{mDsn}\"");
            dsn.PrivilegeItems[PrivilegeName.Connect].PrivilegeType = PrivilegeType.Grant;
            Assert.False(mAdmin.SubmitPrivilege(dsn));
            Assert.Contains("does not exist", mNotices.Last().Message);
            // On failure the edited CONNECT reverts to None.
            Assert.Equal(PrivilegeType.None, dsn.Get(PrivilegeName.Connect));
        }

        [Fact]
        public void SubmitAllForUserGroupServerAndSystemRevoke()
        {
            Privilege catalog = For(mAdmin.FindCatalog(mCatalog), "ann");
            catalog.PrivilegeItems[PrivilegeName.Select].PrivilegeType = PrivilegeType.Grant;
            // SubmitPrivilegeAll sends a single ALL statement and clears the pending per-item
            // edit.
            Assert.True(mAdmin.SubmitPrivilegeAll(catalog, PrivilegeType.Grant));
            Assert.StartsWith("GRANT ALL ON CATALOG", mNotices.Last().Content.ToUpper());
            Assert.Equal((0, PrivilegeStatus.Direct), (catalog.CountChanged, catalog.PrivilegeItems[PrivilegeName.Select].Status));
            // A catalog carries 8 privileges, all granted after GRANT ALL.
            Assert.Equal(8, For(mAdmin.FindCatalog(mCatalog), "ann").CountType(PrivilegeType.Grant));

            Privilege group = For(mAdmin.FindDataService(mService), "ANALYSTS");
            Assert.True(mAdmin.SubmitPrivilegeAll(group, PrivilegeType.Deny));
            Privilege groupBack = For(mAdmin.FindDataService(mService), "ANALYSTS");
            // Denying all on a data service to the group leaves CREATE DSN unset while nine
            // privileges are denied.
            Assert.Equal(PrivilegeType.None, groupBack.Get(PrivilegeName.CreateDsn));
            Assert.Equal(9, groupBack.CountType(PrivilegeType.Deny));

            Privilege server = For(mAdmin, "boss");
            Assert.True(mAdmin.SubmitPrivilegeAll(server, PrivilegeType.Grant));
            // The server level carries 12 privileges.
            Assert.Equal(12, For(mAdmin, "boss").CountType(PrivilegeType.Grant));

            Assert.True(mAdmin.SubmitPrivilegeAll(For(mAdmin.FindCatalog(mCatalog), "ann"), PrivilegeType.None));
            Assert.StartsWith("REVOKE ALL ON CATALOG", mNotices.Last().Content.ToUpper());
            // A revoke of all privileges ends with an AS ADMINISTRATOR clause after the grantee.
            Assert.EndsWith("FROM \"ann\" AS ADMINISTRATOR", mNotices.Last().Content);
            // Once revoked, the only non-default items left are inherited ones.
            Assert.Equal(0, For(mAdmin.FindCatalog(mCatalog), "ann").CountNonDefault - For(mAdmin.FindCatalog(mCatalog), "ann").CountInherited);
            // A submit for a grantee with no account returns false.
            Assert.False(mAdmin.SubmitPrivilegeAll(new Privilege { EntityType = ItemType.Catalog, EntityName = mCatalog, Grantee = "nobody" }, PrivilegeType.Grant));
        }
    }
}
