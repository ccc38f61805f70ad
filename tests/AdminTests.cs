using System;
using System.Collections.Generic;
using System.Linq;
using FendeVel.Platform.FedServer;
using FendeVel.Platform.General;
using Xunit;

namespace FendeVel.Tests
{
    public class AdminServer : IDisposable
    {
        public StandInServer Instance { get; } = new StandInServer();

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

        private static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        // A2
        [Fact]
        public void OpenCloseAndSwapNotify()
        {
            var notices = new List<FSNotifyChangeArgs>();
            FedServerAdmin admin = mServer.Admin("boss", "b0ss", notices);
            Assert.True(admin.Connected, admin.LastError);
            Assert.Equal(DataHubAction.Open, notices.Last().Action);
            Assert.True(notices.Last().Success);
            Assert.DoesNotContain("b0ss", notices.Last().Content);
            Assert.True(admin.CanReconnect);

            admin.Close();
            Assert.False(admin.Connected);
            Assert.Equal(DataHubAction.Close, notices.Last().Action);
            Assert.False(admin.CanReconnect);

            FedServerAdmin wrong = mServer.Admin("boss", "nope", notices);
            Assert.False(wrong.Connected);
            Assert.Contains("invalid password", wrong.LastError);
            Assert.False(notices.Last().Success);

            var sso = new FedServerAdmin { Server = "localhost", Port = mServer.Instance.Port };
            sso.Open();
            Assert.True(sso.Connected, sso.LastError);
            Assert.Contains("SSPI=YES", sso.ConnectedConnectString);

            var with = new FedServerAdmin();
            Assert.True(with.OpenWith(mServer.Instance.ConnectString("ann", "ann1")));
            Assert.Equal("localhost", with.Server);
            with.CloseConnection();
            Assert.False(with.Connected);
            with.Reopen();
            Assert.True(with.Connected);

            var actions = new List<DataHubAction>();
            admin.NotifyChange += (sender, args) => actions.Add(args.Action);
            var other = FendeVel.Unity.DataAccess.IxroRel.GetDataSource(FendeVel.Unity.DataAccess.DataSourceTypes.DFTK)
                .Connect(mServer.Instance.ConnectString("ann", "ann1"));
            admin.SwapConnection(other);
            Assert.True(admin.Connected);
            Assert.Equal(new[] { DataHubAction.Swapped, DataHubAction.Open }, actions);
        }
    }
}
