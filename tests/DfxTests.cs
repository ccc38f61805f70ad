using System;
using System.Data;
using FendeVel.Unity.DataAccess;
using Xunit;

namespace FendeVel.Tests
{
    /// <summary>
    /// xunit builds one Server before the first test of this class and disposes it after the last
    /// one, so anything a test creates on the server stays visible to the other tests.
    /// </summary>
    public class DfxTests : IClassFixture<DfxTests.Server>
    {
        public class Server : IDisposable
        {
            public StandInServer Instance { get; } = new StandInServer();

            public void Dispose()
            {
                Instance.Dispose();
            }
        }

        private readonly StandInServer mServer;

        public DfxTests(Server server)
        {
            mServer = server.Instance;
        }

        /// <summary>
        /// A refused sign-in leaves IsOpen false and sets LastError instead of throwing, as the
        /// refused login below checks.
        /// </summary>
        private DfxConnection Open(string uid, string pwd)
        {
            DfxConnection connection = new DfxConnection { DataSourceType = DataSourceTypes.Enterprise, ConnectionString = mServer.ConnectString(uid, pwd) };
            connection.Open(IntPtr.Zero);
            return connection;
        }

        [Fact]
        public void OpenRunAndFillAgainstTheServer()
        {
            DfxConnection connection = Open("boss", "b0ss");
            Assert.True(connection.IsOpen, connection.LastError);

            var command = new DfxCommand { Connection = connection, CommandText = "CREATE DATA SERVICE \"dfx\" TYPE ORACLE" };
            // The first CREATE reports 1 because the store is new. Repeating it gives -1 and an
            // "already exists" LastError rather than an exception.
            Assert.Equal(1, command.ExecuteNonQuery());
            command.CommandText = "CREATE DATA SERVICE \"dfx\" TYPE ORACLE";
            Assert.Equal(-1, command.ExecuteNonQuery());
            Assert.Contains("already exists", connection.LastError);

            var dataSet = new DataSet();
            var adapter = new DfxDataAdapter
            {
                DfxCommand = new DfxCommand { Connection = connection, CommandText = "SELECT * FROM DATA_SERVICES WHERE DATA_SERVICE_NAME = 'dfx'" },
                TableName = "Data_Services"
            };
            Assert.Equal(1, adapter.Fill(dataSet));
            DataRow row = dataSet.Tables["Data_Services"].Rows[0];
            Assert.Equal("ORACLE", row["TYPE"]);
            // VERSION was not given in CREATE and comes back as an empty string, not DBNull.
            Assert.Equal(string.Empty, row["VERSION"]);

            DataTable identity = DfxConnection.GetDataTable(connection, "SELECT * FROM IDENTITY", "IDENTITY");
            Assert.Equal("boss", identity.Rows[0]["USER_NAME"]);
            // CORP is the domain of "boss" in the directory that StandInServer writes.
            Assert.Equal("CORP", identity.Rows[0]["AUTH_DOMAIN"]);
            connection.Close();
            Assert.False(connection.IsOpen);
        }

        [Fact]
        public void FailuresShowAsLastErrorAndInfoMessages()
        {
            DfxConnection refused = Open("boss", "wrong");
            Assert.False(refused.IsOpen);
            Assert.Contains("invalid password", refused.LastError);

            DfxConnection connection = Open("ann", "ann1");
            string message = null;
            connection.InfoMessage += (sender, args) => message = args.Message;
            var adapter = new DfxDataAdapter { DfxCommand = new DfxCommand { Connection = connection, CommandText = "SELECT * FROM NOWHERE" }, TableName = "x" };
            var dataSet = new DataSet();
            // A failing query makes Fill return 0, add no table and report through InfoMessage.
            // GetDataTable throws DacException for the same query.
            Assert.Equal(0, adapter.Fill(dataSet));
            Assert.Contains("NOWHERE", message);
            Assert.Empty(dataSet.Tables);
            Assert.Throws<DacException>(() => DfxConnection.GetDataTable(connection, "SELECT * FROM NOWHERE", "x"));

            DataTable config = DfxConnection.GetDataTable(connection, "SELECT * FROM USERS WHERE USER_NAME = 'SYSTEM'", "USERS");
            // EXPIRES is checked to come back typed as DateTime.
            Assert.Equal(typeof(DateTime), config.Columns["EXPIRES"].DataType);

            var other = new DfxConnection();
            // SwapConnection adopts a connection already made through the DFTK data source and
            // takes over its connect string. A null connection gives false.
            Assert.True(other.SwapConnection(IxroRel.GetDataSource(DataSourceTypes.DFTK).Connect(mServer.ConnectString("ann", "ann1"))));
            Assert.True(other.IsOpen);
            Assert.Contains("UID=ann", other.ConnectionString);
            Assert.False(other.SwapConnection(null));
        }

        [Fact]
        public void RegisteredServersComeBackAsFederationServers()
        {
            // The GUID keeps this entry's name distinct from any other entry in the registered
            // list.
            string name = "fed" + Guid.NewGuid().ToString("N");
            var entry = new DataSourceEntry
            {
                Name = name,
                UserDescription = "test server",
                ConnectString = mServer.ConnectString("boss", "b0ss"),
                DataSourceType = DataSourceTypes.DBMS,
                SourceType = SourceTypes.DataHub
            };
            Assert.True(entry.CreateRegisteredDSN());
            DataSourceEntry found = DataSourceInfo.GetDftkDataSources().Find(e => e.Name == name);
            // The entry is saved with SourceType DataHub but reads back as FederationServer.
            Assert.Equal(SourceTypes.FederationServer, found.SourceType);
            Assert.Equal("test server", found.UserDescription);
            Assert.Equal(entry.ConnectString, found.ResolveConnectString());
            Assert.True(entry.DeleteRegisteredDSN());
            Assert.Null(DataSourceInfo.GetDftkDataSources().Find(e => e.Name == name));
        }
    }
}
