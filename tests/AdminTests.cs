/*
 * Runs the federation-server admin client end to end against one StandInServer, which xUnit
 * creates once through the class fixture and shares among every test in AdminTests. Each test
 * opens its own FedServerAdmin through AdminServer.Admin and drives it with object calls or raw
 * statements. It then checks the outcome on the same client or on a fresh one from Reloaded, so
 * the assertions reflect what the server stored and not only the client's in-memory lists. The
 * catalog outlives each test, so object names carry a random suffix from Unique to keep tests from
 * colliding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendeVel.Platform.FedServer;
using FendeVel.Platform.General;
using Xunit;

namespace FendeVel.Tests
{
    /// <summary>
    /// Class fixture that owns the server for the whole test class; xUnit calls Dispose after the
    /// last test of the class, which stops the server.
    /// </summary>
    public class AdminServer : IDisposable
    {
        /// <summary>
        /// Created once with the fixture; tests read its Port and ConnectString to reach it.
        /// </summary>
        public StandInServer Instance { get; } = new StandInServer();

        /// <summary>
        /// Returns a client already opened with the given login, defaulting to the administrator
        /// login most tests use. The notice handler is attached before Open so the Open notice
        /// itself is captured. A failed Open does not throw here, so callers check Connected and
        /// LastError.
        /// </summary>
        public FedServerAdmin Admin(string uid = "boss", string pwd = "b0ss", List<FSNotifyChangeArgs> notices = null)
        {
            var admin = new FedServerAdmin { Name = "test", Server = "localhost", Port = Instance.Port };
            if (notices != null)
            {
                admin.NotifyChange += (sender, args) => notices.Add(args);
            }
            admin.Open(new Credentials(uid, pwd));
            return admin;
        }

        public void Dispose()
        {
            Instance.Dispose();
        }
    }

    public class AdminTests : IClassFixture<AdminServer>
    {
        private readonly AdminServer mServer;

        public AdminTests(AdminServer server)
        {
            mServer = server;
        }

        /// <summary>
        /// Appends the first eight hex digits of a GUID in N format, which has no hyphens; prefix
        /// ds gives names shaped like ds3f9a1c07. This keeps names distinct between tests that
        /// share the fixture's catalog.
        /// </summary>
        private static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>
        /// Covers the open and close lifecycle and its notices, a failed login, integrated login,
        /// opening from a connect string, and swapping in another connection.
        /// </summary>
        [Fact]
        public void OpenCloseAndSwapNotify()
        {
            var notices = new List<FSNotifyChangeArgs>();
            FedServerAdmin admin = mServer.Admin("boss", "b0ss", notices);
            Assert.True(admin.Connected, admin.LastError);
            Assert.Equal(DataHubAction.Open, notices.Last().Action);
            Assert.True(notices.Last().Success);
            // The password must not appear in the text of the Open notice.
            Assert.DoesNotContain("b0ss", notices.Last().Content);
            Assert.True(admin.CanReconnect);

            admin.Close();
            Assert.False(admin.Connected);
            Assert.Equal(DataHubAction.Close, notices.Last().Action);
            Assert.False(admin.CanReconnect);

            // Wrong password containing a brace: the login fails, the notice is marked failed, and
            // it must not carry the tail of the password.
            FedServerAdmin wrong = mServer.Admin("boss", "no}pe", notices);
            Assert.False(wrong.Connected);
            Assert.Contains("invalid password", wrong.LastError);
            Assert.False(notices.Last().Success);
            Assert.DoesNotContain("pe}", notices.Last().Content);

            // With no credentials, Open falls back to integrated login, which shows up as SSPI=YES
            // in the connect string actually used.
            var sso = new FedServerAdmin { Server = "localhost", Port = mServer.Instance.Port };
            sso.Open();
            Assert.True(sso.Connected, sso.LastError);
            Assert.Contains("SSPI=YES", sso.ConnectedConnectString);

            // OpenWith takes the server from the connect string itself; after CloseConnection,
            // Reopen must connect again with that same string.
            var with = new FedServerAdmin();
            Assert.True(with.OpenWith(mServer.Instance.ConnectString("ann", "ann1")));
            Assert.Equal("localhost", with.Server);
            with.CloseConnection();
            Assert.False(with.Connected);
            with.Reopen();
            Assert.True(with.Connected);

            // Registered after the earlier handler, so this list only sees notices raised from
            // here on, recorded as pairs of action and success.
            var actions = new List<(DataHubAction, bool)>();
            admin.NotifyChange += (sender, args) => actions.Add((args.Action, args.Success));
            // A second, independent connection made through the generic data-access layer with the
            // non-administrator login.
            var other = FendeVel.Unity.DataAccess.IxroRel.GetDataSource(FendeVel.Unity.DataAccess.DataSourceTypes.DFTK)
                .Connect(mServer.Instance.ConnectString("ann", "ann1"));
            admin.SwapConnection(other);
            Assert.True(admin.Connected);
            // Swapping raises exactly two notices, in this order: Swapped, then Open, both
            // successful.
            Assert.Equal(new[] { (DataHubAction.Swapped, true), (DataHubAction.Open, true) }, actions);
        }

        /// <summary>
        /// Opens a new client and loads services, catalogs and data sources, so later lookups read
        /// stored state. The &amp;&amp; stops at the first load that fails, and the assert then
        /// fails.
        /// </summary>
        private static FedServerAdmin Reloaded(AdminServer server)
        {
            FedServerAdmin fresh = server.Admin();
            Assert.True(fresh.LoadDataService() && fresh.LoadCatalog() && fresh.LoadDataSource());
            return fresh;
        }

        /// <summary>
        /// Round trip for each object kind: create, reload and compare, update, rename with
        /// dependants following, then cascade delete.
        /// </summary>
        [Fact]
        public void CreateLoadAlterRenameAndDeleteItems()
        {
            FedServerAdmin admin = mServer.Admin();
            string ds = Unique("ds"), cat = Unique("cat"), sch = Unique("sch"), dsn = Unique("dsn");

            // Setting Catalog on the service makes the server create that catalog along with it.
            // No Catalog object is created explicitly, yet FindCatalog later finds it under this
            // service.
            var service = new DataService(ds, ServiceType.MYSQL) { Catalog = cat, Version = "8.0" };
            service.Config.Add("DRIVER", "MYSQL");
            // A parenthesised option value; after reload it is read back as a sub-property with
            // its own keys, so PORT gives 3306.
            service.Config.Add("CONOPTS", "(HOST=db; PORT=3306)");
            Assert.True(admin.Create(service));
            Assert.Contains(service, admin.DataServices);
            var schema = new Schema(sch) { CatalogName = cat };
            schema.PrimaryPath = "/data";
            Assert.True(admin.Create(schema));
            var source = new DataSource(dsn) { DataServiceName = ds, Description = "sales data" };
            source.Catalog = cat;
            source.Config.Add("TS_SQL", "YES");
            Assert.True(admin.Create(source));
            // A second service with the same name is refused, and Create reports this as false
            // rather than throwing.
            Assert.False(admin.Create(new DataService(ds, ServiceType.MYSQL)));

            FedServerAdmin fresh = Reloaded(mServer);
            DataService loaded = fresh.FindDataService(ds);
            Assert.Equal((ServiceType.MYSQL, "8.0"), (loaded.ServiceType, loaded.Version));
            Assert.Equal(cat, loaded.Catalog);
            Assert.Equal("MYSQL", loaded.Config.ValueOf("DRIVER"));
            Assert.Equal("3306", loaded.Config.Get("CONOPTS").ValueOf("PORT"));
            Assert.Equal(ds, fresh.FindCatalog(cat).DataServiceName);
            Assert.Equal("/data", fresh.FindSchema(cat, sch).PrimaryPath);
            // Schemas and data sources record the login that created them as user or owner.
            Assert.Equal("boss", fresh.FindSchema(cat, sch).UserName);
            DataSource loadedSource = fresh.FindDataSource(dsn);
            Assert.Equal(("sales data", cat, "boss"), (loadedSource.Description, loadedSource.Catalog, loadedSource.Owner));
            Assert.Equal("YES", loadedSource.Config.ValueOf("TS_SQL"));
            // The validity check only counts when the loaded service is a base service; otherwise
            // the assert passes regardless.
            Assert.True(fresh.BaseServiceIsValid(loaded) || !loaded.IsBaseService);

            loaded.Config.Set("DRIVER", "ODBC");
            // Marking the property Drop makes Update remove it from the stored options, so after
            // reload Get returns null.
            loaded.Config.Get("CONOPTS").State = ConfigState.Drop;
            Assert.True(fresh.Update(loaded));
            FedServerAdmin catalogAdmin = fresh;
            Catalog loadedCatalog = catalogAdmin.FindCatalog(cat);
            loadedCatalog.ExternalName = "native_db";
            loadedCatalog.Config.Add("PATH", "/db");
            Assert.True(fresh.Update(loadedCatalog));
            loadedSource.Description = "new text";
            Assert.True(fresh.Update(loadedSource));
            FedServerAdmin again = Reloaded(mServer);
            Assert.Equal("ODBC", again.FindDataService(ds).Config.ValueOf("DRIVER"));
            Assert.Null(again.FindDataService(ds).Config.Get("CONOPTS"));
            Assert.Equal("native_db", again.FindCatalog(cat).ExternalName);
            Assert.Equal("/db", again.FindCatalog(cat).Config.ValueOf("PATH"));
            Assert.Equal("new text", again.FindDataSource(dsn).Description);

            string ds2 = Unique("ds"), cat2 = Unique("cat"), sch2 = Unique("sch"), dsn2 = Unique("dsn");
            // Renaming the service moves its catalogs along with it. The catalog reports the new
            // service name on this same client, without a reload.
            Assert.True(again.Rename(again.FindDataService(ds), ds2));
            Assert.Equal(ds2, again.FindCatalog(cat).DataServiceName);
            // An empty new name is refused with false and leaves the catalog as it was, so the
            // next rename still finds it.
            Assert.False(again.Rename(again.FindCatalog(cat), ""));
            Assert.True(again.Rename(again.FindCatalog(cat), cat2));
            // The schema is looked up under the catalog's new name, since the catalog was renamed
            // just before.
            Assert.True(again.Rename(again.FindSchema(cat2, sch), sch2));
            Assert.True(again.Rename(again.FindDataSource(dsn), dsn2));
            FedServerAdmin renamed = Reloaded(mServer);
            Assert.Null(renamed.FindDataService(ds));
            Assert.Equal(ds2, renamed.FindCatalog(cat2).DataServiceName);
            Assert.NotNull(renamed.FindSchema(cat2, sch2));
            Assert.Equal(ds2, renamed.FindDataSource(dsn2).DataServiceName);

            // Deleting a service cascades to its catalogs and their schemas, and the client drops
            // them from its lists at once. The reload then confirms the server dropped them too,
            // including the data source.
            Assert.True(renamed.Delete(renamed.FindDataService(ds2)));
            Assert.Null(renamed.FindCatalog(cat2));
            Assert.Null(renamed.FindSchema(cat2, sch2));
            FedServerAdmin gone = Reloaded(mServer);
            Assert.Null(gone.FindDataService(ds2));
            Assert.Null(gone.FindCatalog(cat2));
            Assert.Null(gone.FindSchema(cat2, sch2));
            Assert.Null(gone.FindDataSource(dsn2));
        }

        /// <summary>
        /// Deletes schema, data source and catalog one at a time, children first, and the parent
        /// service must survive. Deleting an object that no longer exists returns false.
        /// </summary>
        [Fact]
        public void DeletingSingleItems()
        {
            FedServerAdmin admin = mServer.Admin();
            string ds = Unique("ds"), cat = Unique("cat"), sch = Unique("sch"), dsn = Unique("dsn");
            Assert.True(admin.Create(new DataService(ds, ServiceType.ORACLE)));
            Assert.True(admin.Create(new Catalog(cat) { DataServiceName = ds }));
            Assert.True(admin.Create(new Schema(sch) { CatalogName = cat }));
            Assert.True(admin.Create(new DataSource(dsn) { DataServiceName = ds }));
            Assert.True(admin.Delete(admin.FindSchema(cat, sch)));
            Assert.True(admin.Delete(admin.FindDataSource(dsn)));
            Assert.True(admin.Delete(admin.FindCatalog(cat)));
            Assert.False(admin.Delete(new Catalog(cat)));
            FedServerAdmin fresh = Reloaded(mServer);
            Assert.NotNull(fresh.FindDataService(ds));
            Assert.Null(fresh.FindCatalog(cat));
            Assert.Null(fresh.FindDataSource(dsn));
        }

        /// <summary>
        /// FedServerList registry: adding, lookup by name, id and source, update, refresh from the
        /// shared store, saving and loading a file, and deletion by id or by name.
        /// </summary>
        [Fact]
        public void ServerListKeepsRegistersAndReloadsServers()
        {
            var list = new FedServerList();
            int port = mServer.Instance.Port;
            var connect = new FedServerConnect(Unique("srv")) { Server = "localhost", Port = port, Description = "stand-in" };
            Assert.True(list.AddConnect(connect));
            // Name lookup ignores case, and the id lookup returns the very same instance.
            FedServerAdmin added = list.FindByName(connect.Name.ToUpper());
            Assert.Same(added, list.FindByID(added.FedServerID));
            // Same source means the same host, compared without regard to case, and the same port;
            // a different port gives null.
            Assert.Same(added, list.FindSameSource(new FedServerConnect { Server = "LOCALHOST", Port = port }));
            Assert.Null(list.FindSameSource(new FedServerConnect { Server = "localhost", Port = port + 1 }));
            Assert.False(list.IsUniqueName(connect.Name));

            // The copy carries the same id, so Update matches the registered entry by id and
            // changes its name and description in place on that same object.
            var copy = new FedServerConnect(added) { FedServerID = added.FedServerID, Name = Unique("renamed"), Description = "changed" };
            Assert.True(list.Update(copy));
            Assert.Equal("changed", added.Description);

            // A separate list filled by DacRefresh sees the update under the new name only, so
            // registrations are shared beyond one list instance.
            var refreshed = new FedServerList();
            refreshed.DacRefresh();
            FedServerAdmin back = refreshed.FindByName(copy.Name);
            Assert.Equal(("localhost", port, "changed"), (back.Server, back.Port, back.Description));
            Assert.Null(refreshed.FindByName(connect.Name));
            // Refreshing after Open must keep the already connected entry connected.
            back.Open(new Credentials("boss", "b0ss"));
            refreshed.DacRefresh();
            Assert.True(back.Connected, back.LastError);

            string file = TestHome.NewFile("servers.xml");
            Assert.True(list.SaveAs(file));
            var loaded = new FedServerList();
            Assert.True(loaded.Load(file));
            Assert.Equal(port, loaded.FindByName(copy.Name).Port);
            // Loading a file that does not exist still succeeds and leaves the list empty.
            Assert.True(loaded.Load(TestHome.NewFile("missing.xml")));
            Assert.Empty(loaded);

            Assert.True(list.Delete(added.FedServerID));
            // An id that was never registered gives false.
            Assert.False(list.Delete(1000));
            refreshed.DacRefresh();
            Assert.Null(refreshed.FindByName(copy.Name));
            Assert.True(list.AddConnect(new FedServerConnect(Unique("srv")) { Server = "localhost", Port = port }));
            // Only the entry just added remains, so deleting it by name leaves the list empty.
            Assert.True(list.Delete(list[0].Name));
            Assert.Empty(list);
        }

        /// <summary>
        /// Server-wide options: shared login manager, password, key and trace path are stored on
        /// the server and read back by a new client. Null arguments leave a value as it was, while
        /// a blank trace path clears it.
        /// </summary>
        [Fact]
        public void ServerOptionsAreSetAndDropped()
        {
            var notices = new List<string>();
            FedServerAdmin admin = mServer.Admin();
            admin.NotifyChange += (sender, args) => notices.Add(args.Content);
            Assert.True(admin.LoadDataService());
            admin.AlterServer("mgr", "s3cret", "KEY1", "/tmp/trace.log");
            // No notice raised by AlterServer may carry the password.
            Assert.DoesNotContain(notices, n => n != null && n.Contains("s3cret"));
            FedServerAdmin fresh = mServer.Admin();
            Assert.True(fresh.LoadDataService());
            Assert.Equal(("KEY1", "mgr", "/tmp/trace.log"), (fresh.SharedLoginKey, fresh.SharedLoginManager.UserID, fresh.TraceFilePath));

            fresh.AlterServer(null, null, null, " ");
            Assert.True(fresh.SetSharedLoginCredentials("mgr2", "pw2"));
            // An empty password is refused, and the earlier manager stays in place, as the assert
            // below shows.
            Assert.False(fresh.SetSharedLoginCredentials("mgr3", ""));
            FedServerAdmin again = mServer.Admin();
            Assert.True(again.LoadDataService());
            Assert.Equal(("KEY1", "mgr2", string.Empty), (again.SharedLoginKey, again.SharedLoginManager.UserID, again.TraceFilePath));
            // The row holding server-wide options is kept out of the data service list.
            Assert.DoesNotContain(again.DataServices, d => d.Name == "__SERVER__");
        }

        /// <summary>
        /// Raw statements through Execute: DDL shows up in the client's lists without an explicit
        /// reload, a SELECT fills Results, and errors come back in the notice rather than as
        /// exceptions.
        /// </summary>
        [Fact]
        public void AdHocSqlFillsResultsAndReloadsAfterDdl()
        {
            var notices = new List<FSNotifyChangeArgs>();
            FedServerAdmin admin = mServer.Admin("boss", "b0ss", notices);
            string ds = Unique("ds");
            // The name is quoted so the generated name is taken exactly as written.
            admin.Execute("CREATE DATA SERVICE \"" + ds + "\" TYPE ORACLE");
            Assert.True(notices.Last().Success);
            Assert.NotNull(admin.FindDataService(ds));
            admin.Execute("select DATA_SERVICE_NAME, TYPE from data_services where DATA_SERVICE_NAME = '" + ds + "'");
            FSNotifyChangeArgs select = notices.Last();
            Assert.Equal((true, 1, "ORACLE"), (select.Success, select.RowsReturned, (string)select.Results.Rows[0]["TYPE"]));
            admin.Execute("DROP DATA SERVICE \"" + ds + "\"");
            Assert.Null(admin.FindDataService(ds));
            // Dropping a second time fails, with a does-not-exist message in the notice.
            admin.Execute("DROP DATA SERVICE \"" + ds + "\"");
            Assert.False(notices.Last().Success);
            Assert.Contains("does not exist", notices.Last().Message);
            // An empty quoted name is rejected as a syntax error.
            admin.Execute("CREATE DATA SERVICE \"\" TYPE ORACLE");
            Assert.Contains("Syntax error", notices.Last().Message);
        }

        /// <summary>
        /// Role flags after OpenEnterprise for the system login, an administrator and an ordinary
        /// user. It then logs in repeatedly to check that nothing carries over between clients.
        /// </summary>
        [Fact]
        public void IdentityAndRoles()
        {
            FedServerAdmin system = mServer.Admin("system", "sys");
            // IsAdministrator is false before OpenEnterprise, even for the system login.
            Assert.False(system.IsAdministrator);
            system.OpenEnterprise();
            Assert.True(system.IsEnterprise);
            Assert.True(system.IsAdministrator);
            Assert.True(system.IsSystemUser);
            Assert.True(system.IsAdministratorOrSystemUser);
            Assert.Equal(" AS ADMINISTRATOR", system.RolePhrase);

            FedServerAdmin boss = mServer.Admin();
            boss.OpenEnterprise();
            Assert.True(boss.IsAdministrator);
            Assert.False(boss.IsSystemUser);

            FedServerAdmin ann = mServer.Admin("ann", "ann1");
            ann.OpenEnterprise();
            Assert.False(ann.IsAdministrator);
            Assert.False(ann.IsAdministratorOrSystemUser);
            Assert.Equal(string.Empty, ann.RolePhrase);
            Assert.Equal("ann", ann.Identity.Name);

            // The ordinary login comes both first and last, so identity or the system flag leaking
            // from a previous client would show. The name is compared in lower case.
            foreach (string[] login in new[] { new[] { "ann", "ann1" }, new[] { "system", "sys" }, new[] { "boss", "b0ss" }, new[] { "ann", "ann1" } })
            {
                FedServerAdmin next = mServer.Admin(login[0], login[1]);
                next.OpenEnterprise();
                Assert.Equal(login[0], next.Identity.Name.ToLower());
                Assert.Equal(login[0] == "system", next.IsSystemUser);
                next.Close();
            }
        }
    }
}
