/*
 * Tests the data-source layer, which parses, merges and rewrites connect strings, keeps registered
 * DSNs and saved connections, resolves and caches connections, and maps SQL type codes.
 * NewDatabase also serves ConnectionTests as its way to get a fresh SQLite file. Registrations use
 * random names so runs don't collide with earlier entries, and most are deleted again before the
 * test ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FendeVel.Unity.DataAccess;
using Xunit;

namespace FendeVel.Tests
{
    public class DataSourceTests
    {
        /// <summary>
        /// Writes an empty file so the path exists before anything connects. Setup SQL runs on its
        /// own connection, which is disposed before the path is returned, and a failure reports the
        /// driver's message.
        /// </summary>
        public static string NewDatabase(string sql = null)
        {
            string file = TestHome.NewFile("test.db");
            File.WriteAllBytes(file, new byte[0]);
            if (sql != null)
            {
                IDFConnection conn = IxroRel.GetDataSource(DataSourceTypes.SQLITE).Connect("FILE=" + file);
                Assert.True(conn.Execute(sql), conn.GetErrorMessage());
                ((IDisposable)conn).Dispose();
            }
            return file;
        }

        [Fact]
        public void ConnectStringTools()
        {
            IDFDataSource ds = IxroRel.GetDataSource();
            // A braced value may contain semicolons, so PWD={p;w} yields p;w, and all five pairs
            // are counted. DFXTYPE=TKTS selects DFTK, while a lone FILE pair is taken as SQLite.
            DFConnectStringInfo info = ds.AnalyzeConnectString("DFXTYPE=TKTS;DSN=fed;UID=me;PWD={p;w};DOMAIN=corp");
            Assert.Equal(DataSourceTypes.DFTK, info.srcType);
            Assert.Equal("p;w", info.password);
            Assert.True(info.hasCredentials);
            Assert.Equal(5, info.attributeCount);
            Assert.Equal(DataSourceTypes.SQLITE, ds.AnalyzeConnectString("FILE=/tmp/x.db").srcType);

            // Keys match without regard to case, so "pwd" finds PWD.
            Assert.Equal("p;w", ds.GetConnectStringElement("UID=me;PWD={p;w};", "pwd"));
            // Pairs from the second string override the first (B=3) and new keys are appended.
            // Every pair in the output ends with a semicolon.
            Assert.Equal("A=1;B=3;C=4;", ds.MergeConnectString("A=1;B=2", "B=3;C=4"));
            Assert.Equal("A=1;B=2;", ds.AlterConnectString("A=1", AlterConnectStringActions.AddOrModify, "B", "2"));
            Assert.Equal("B=2;", ds.AlterConnectString("A=1;B=2", AlterConnectStringActions.Delete, "A", null));
            Assert.Equal("DSN=x;", ds.AlterConnectString("DSN=x;UID=u;PWD=p", AlterConnectStringActions.StripCredentials, null, null));
            // Trim drops the pair whose value is blank.
            Assert.Equal("A=1;", ds.AlterConnectString("A=1; B= ;", AlterConnectStringActions.Trim, null, null));
            Assert.Equal("UID=u;PWD=********;", ds.GetPrintableConnectString("UID=u;PWD=secret"));

            // Pairs other than credentials stay readable and the password is hidden.
            // GetConnectStringElement still returns the plain password from the encrypted form,
            // while a malformed encrypted value makes Decrypt return null with a message naming
            // PWD.
            string encrypted = ds.EncryptConnectString("SERVER=host;DSN=fed;UID=u;PWD=secret");
            Assert.Contains("SERVER=host;DSN=fed;", encrypted);
            Assert.DoesNotContain("secret", encrypted);
            Assert.Equal("SERVER=host;DSN=fed;UID=u;PWD=secret;", ds.DecryptConnectString(encrypted));
            Assert.Equal("secret", ds.GetConnectStringElement(encrypted, "PWD"));
            Assert.Null(ds.DecryptConnectString("PWD=@ENC@broken;"));
            Assert.Contains("PWD", ds.GetErrorMessage());
        }

        [Fact]
        public void RegisteredDataSourcesAndSavedConnections()
        {
            IDFDataSource ds = IxroRel.GetDataSource();
            string name = "reg" + Guid.NewGuid().ToString("N");
            Assert.True(ds.CreateRegisteredDSN(DataSourceTypes.SQLITE, name, "a file", "FILE=/tmp/a.db", "corp"));
            DataSourceTypes type;
            string desc, conn, domain, custom;
            Assert.True(ds.GetRegisteredDSNInfo(name, out type, out desc, out conn, out domain));
            Assert.Equal((DataSourceTypes.SQLITE, "a file", "FILE=/tmp/a.db", "corp"), (type, desc, conn, domain));

            string other = TestHome.NewFile("other.json");
            // A registration written to an explicit file is found only through that file, so the
            // plain lookup of "fed" fails. The custom type comes back through the extra out
            // parameter.
            Assert.True(ds.CreateRegisteredDSN(DataSourceTypes.DFTK, "fed", "server", "DFXTYPE=TKTS;SERVER=h", "", "FederationServer", other));
            Assert.True(ds.GetRegisteredDSNInfo("fed", out type, out desc, out conn, out domain, out custom, other));
            Assert.Equal((DataSourceTypes.DFTK, "FederationServer"), (type, custom));
            Assert.False(ds.GetRegisteredDSNInfo("fed", out type, out desc, out conn, out domain));

            // Only SQLite registrations in the default store are listed, so fed (DFTK, stored in
            // another file) is absent.
            IDFDacCursor list = ds.GetDataSourceList(DataSourceTypes.SQLITE, 0);
            var names = new List<string>();
            while (list.Next() == CursorNextTypes.Success)
            {
                names.Add(list.GetStringValue(DFDacConstants.SourceColName));
            }
            Assert.Contains(name, names);
            Assert.DoesNotContain("fed", names);

            // Saved connections are kept per kind. DataSourceTypes.Null matches any type, but a
            // name saved as User isn't found as System.
            Assert.True(ds.SaveConnection("FILE=/tmp/b.db;UID=u", SavedConnectionTypes.User, DataSourceTypes.SQLITE, name));
            Assert.True(ds.SaveConnection("FILE=/tmp/c.db", SavedConnectionTypes.System, DataSourceTypes.SQLITE, "sys" + name));
            string saved;
            Assert.True(ds.GetSavedConnection(name, DataSourceTypes.Null, SavedConnectionTypes.User, out saved));
            Assert.Equal("FILE=/tmp/b.db;UID=u", saved);
            Assert.False(ds.GetSavedConnection(name, DataSourceTypes.SQLITE, SavedConnectionTypes.System, out saved));
            // GetConnectString prefers a saved connection over the registration. Once it is
            // deleted, the registered FILE=/tmp/a.db comes back.
            Assert.Equal("FILE=/tmp/b.db;UID=u", ds.GetConnectString(name, DataSourceTypes.SQLITE));
            Assert.Equal("FILE=/tmp/c.db", ds.GetConnectString("sys" + name, DataSourceTypes.SQLITE));
            Assert.True(ds.DeleteSavedConnection(DataSourceTypes.SQLITE, SavedConnectionTypes.User, name));
            Assert.False(ds.DeleteSavedConnection(DataSourceTypes.SQLITE, SavedConnectionTypes.User, name));
            Assert.Equal("FILE=/tmp/a.db", ds.GetConnectString(name, DataSourceTypes.SQLITE));

            string file = TestHome.NewFile("conn.txt");
            Assert.True(ds.SaveConnectionToFile("FILE=/tmp/a.db", file, name));
            // The file gets the DSN pair first, then the given pairs.
            Assert.Equal("DSN=" + name + ";FILE=/tmp/a.db;", File.ReadAllText(file).Trim());
            Assert.Equal("parent.syscat", ds.GetSyscatDsn("parent", "syscat"));

            Assert.True(ds.DeleteRegisteredDSN(name));
            // Deleting an already deleted DSN fails and leaves a message.
            Assert.False(ds.DeleteRegisteredDSN(name));
            Assert.NotEmpty(ds.GetErrorMessage());
        }

        [Fact]
        public void ConnectingByFileDsnAndCache()
        {
            string file = NewDatabase("CREATE TABLE t (a INTEGER)");
            IDFDataSource ds = IxroRel.GetDataSource(DataSourceTypes.SQLITE);
            IDFConnection byFile = ds.ConnectNoPrompt("FILE=" + file);
            Assert.True(byFile.IsConnected);
            Assert.Equal(DataSourceTypes.SQLITE, byFile.GetDataSourceType());

            string dsn = "dsn" + Guid.NewGuid().ToString("N");
            ds.CreateRegisteredDSN(DataSourceTypes.SQLITE, dsn, "", "FILE=" + file, "");
            string resolved;
            bool haveCreds;
            Assert.True(ds.ResolveConnection("DSN=" + dsn + ";PWD=x", out resolved, out haveCreds));
            // Registered pairs come first, then the caller's own pairs, each ending with a
            // semicolon; the PWD pair counts as credentials.
            Assert.Equal("FILE=" + file + ";DSN=" + dsn + ";PWD=x;", resolved);
            Assert.True(haveCreds);
            Assert.NotNull(ds.Connect("DSN=" + dsn));

            IDFConnection cached = ds.ConnectWithCache(dsn, DataSourceTypes.SQLITE);
            Assert.NotNull(cached);
            Assert.NotNull(ds.ConnectWithCacheNoPrompt(dsn, DataSourceTypes.SQLITE));
            Assert.NotNull(ds.ConnectWithCache(dsn, DataSourceTypes.SQLITE, IntPtr.Zero));

            // The cache wins over the registration until it is cleared.
            string other = NewDatabase();
            ds.UpdateCache(dsn, DataSourceTypes.SQLITE, "FILE=" + other + ";UID=u;PWD=p");
            Assert.Contains(other, ds.ConnectWithCache(dsn, DataSourceTypes.SQLITE).GetConnectString());
            // ClearCredentials removes UID and PWD from the cached entry but keeps it, so the
            // cache still points at the other file.
            IxroRel.ClearCredentials();
            Assert.Equal("FILE=" + other + ";", ds.ConnectWithCache(dsn, DataSourceTypes.SQLITE).GetConnectString());
            // Clearing the one entry, shutting down the cache singleton, and clearing everything
            // each let the registration win again.
            ds.ClearCache(dsn, DataSourceTypes.SQLITE);
            Assert.Contains(file, ds.ConnectWithCache(dsn, DataSourceTypes.SQLITE).GetConnectString());
            ds.UpdateCache(dsn, DataSourceTypes.SQLITE, "FILE=" + other);
            Assert.True(DFConnCacheSingleton.Shutdown());
            Assert.Contains(file, ds.ConnectWithCache(dsn, DataSourceTypes.SQLITE).GetConnectString());
            ds.UpdateCache(dsn, DataSourceTypes.SQLITE, "FILE=" + other);
            ds.ClearCache();
            Assert.Contains(file, ds.ConnectWithCache(dsn, DataSourceTypes.SQLITE).GetConnectString());
            ds.DeleteRegisteredDSN(dsn);
        }

        [Fact]
        public void FailedConnectsLeaveAMessage()
        {
            IDFDataSource ds = IxroRel.GetDataSource(DataSourceTypes.SQLITE);
            // A path in an absent directory makes Connect return null with a message that names
            // the path.
            Assert.Null(ds.Connect("FILE=/nonexistent/dir/x.db"));
            Assert.Contains("/nonexistent/dir/x.db", ds.GetErrorMessage());
            Assert.Null(ds.Connect("DSN=nothing-registered"));
            Assert.NotEmpty(ds.GetErrorMessage());
            string resolved;
            bool haveCreds;
            // With saved connections excluded and no DSN, resolution fails and reports no
            // credentials.
            Assert.False(ds.ResolveConnection("UID=u", out resolved, out haveCreds, ResolveFlags.NoSaved));
            Assert.False(haveCreds);
            // An undefined DataSourceTypes value makes GetDataSource throw rather than return
            // null.
            Assert.Equal("The data source could not be created.", Assert.Throws<IxroRelException>(() => IxroRel.GetDataSource((DataSourceTypes)9)).Message);
        }

        [Fact]
        public void SqlTypeMapping()
        {
            Assert.Equal(DFDataTypes.Integer, IxroRel.GetTypeFromSQLType(4));
            Assert.Equal(DFDataTypes.String, IxroRel.GetTypeFromSQLType(12));
            Assert.Equal(DFDataTypes.Date, IxroRel.GetTypeFromSQLType(93));
            Assert.Equal(DFDataTypes.Boolean, IxroRel.GetTypeFromSQLType(-7));
            Assert.Equal(DFDataTypes.Real, IxroRel.GetTypeFromSQLType(3));
            // The longer overloads also weigh scale and precision. Code 3 is Integer at scale 0
            // but Real at scale 2. Code 2 at scale 0 stays Integer at precision 10 but becomes
            // Real at 30.
            Assert.Equal(DFDataTypes.Integer, IxroRel.GetTypeFromSQLType2(3, 0));
            Assert.Equal(DFDataTypes.Real, IxroRel.GetTypeFromSQLType2(3, 2));
            Assert.Equal(DFDataTypes.Integer, IxroRel.GetTypeFromSQLType3(2, 10, 0));
            Assert.Equal(DFDataTypes.Real, IxroRel.GetTypeFromSQLType3(2, 30, 0));
            // A code with no mapping gives Unknown rather than throwing.
            Assert.Equal(DFDataTypes.Unknown, IxroRel.GetTypeFromSQLType(-4));
        }
    }
}
