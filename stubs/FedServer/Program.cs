// Stand-in for the Federation Server: listens on 127.0.0.1 at --port, keeps its catalog in the
// SQLite file --store and signs users in from the directory file --directory. Each request and
// answer is one line of JSON: login, query, execute and directory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using DacEngine;

namespace FedServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Dictionary<string, string> options = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                options[args[i].TrimStart('-')] = args[i + 1];
            }
            if (!options.ContainsKey("port") || !options.ContainsKey("store") || !options.ContainsKey("directory"))
            {
                Console.Error.WriteLine("usage: FedServer --port <port> --store <catalog.db> --directory <directory.json>");
                return 2;
            }

            Catalog catalog = new Catalog(options["store"], options["directory"]);
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(options["port"]));
            listener.Start();
            Console.WriteLine("Federation Server stand-in listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client, catalog)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient client, Catalog catalog)
        {
            using (client)
            using (Session session = new Session(catalog))
            {
                NetworkStream stream = client.GetStream();
                StreamReader reader = new StreamReader(stream, new UTF8Encoding(false));
                StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
                string line;
                try
                {
                    while ((line = reader.ReadLine()) != null)
                    {
                        JsonObject answer;
                        try
                        {
                            lock (catalog)
                            {
                                answer = session.Handle(JsonNode.Parse(line).AsObject());
                            }
                        }
                        catch (Exception e)
                        {
                            answer = Session.Refuse(e.Message);
                        }
                        writer.WriteLine(answer.ToJsonString());
                    }
                }
                catch (IOException)
                {
                }
            }
        }
    }

    /// <summary>
    /// One client connection: who signed in and its own view of the catalog.
    /// </summary>
    public class Session : IDisposable
    {
        private readonly Catalog mCatalog;
        private SqliteDriver mDb;

        public Session(Catalog catalog)
        {
            mCatalog = catalog;
        }

        public DirectoryUser User { get; private set; }

        public static JsonObject Refuse(string message)
        {
            return new JsonObject { ["ok"] = false, ["error"] = message };
        }

        public JsonObject Handle(JsonObject request)
        {
            string op = (string)request["op"];
            if (op == "directory")
            {
                return new JsonObject { ["ok"] = true, ["directory"] = JsonNode.Parse(File.ReadAllText(mCatalog.DirectoryFile)) };
            }
            if (op == "login")
            {
                return Login(request);
            }
            if (User == null)
            {
                return Refuse("Not signed in.");
            }

            string sql = ((string)request["sql"] ?? string.Empty).Trim().TrimEnd(';');
            List<object> args = (request["args"] as JsonArray ?? new JsonArray()).Select(Arg).ToList();
            string first = sql.Split(new[] { ' ', '\t', '\r', '\n', '(' }, 2)[0].ToUpperInvariant();
            if (first == "SELECT" || first == "WITH")
            {
                EngineCursor cursor = mDb.Select(sql, args);
                if (cursor == null)
                {
                    return Refuse(mDb.Error);
                }
                using (cursor)
                {
                    JsonArray rows = new JsonArray();
                    int next;
                    while ((next = cursor.Next()) == EngineCursor.Success)
                    {
                        rows.Add(new JsonArray(Enumerable.Range(0, cursor.Names.Length).Select(i => Json(cursor.Value(i))).ToArray()));
                    }
                    if (next == EngineCursor.Failure)
                    {
                        return Refuse(cursor.Error);
                    }
                    return new JsonObject
                    {
                        ["ok"] = true,
                        ["names"] = new JsonArray(cursor.Names.Select(n => (JsonNode)n).ToArray()),
                        ["types"] = new JsonArray(cursor.Types.Select(t => (JsonNode)t).ToArray()),
                        ["rows"] = rows
                    };
                }
            }

            int changed = new Statement(mCatalog, mDb, User, sql).Run();
            return new JsonObject { ["ok"] = true, ["rows"] = changed };
        }

        private static object Arg(JsonNode node)
        {
            if (node == null) return null;
            switch (node.GetValueKind())
            {
                case JsonValueKind.Number: return node.ToJsonString().Contains('.') ? (object)(double)node : (long)node;
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return (string)node;
            }
        }

        private static JsonNode Json(object value)
        {
            switch (value)
            {
                case null: return null;
                case long l: return l;
                case double d: return d;
                case bool b: return b;
                case byte[] bytes: return Convert.ToBase64String(bytes);
                default: return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        private JsonObject Login(JsonObject request)
        {
            bool sspi = (bool?)request["sspi"] ?? false;
            string uid = sspi ? (string)request["osUser"] : (string)request["uid"];
            DirectoryUser user = mCatalog.FindLogin(uid);
            if (user == null)
            {
                return Refuse("Login failed: unknown user " + uid + ".");
            }
            if (!sspi && user.Password != (string)request["pwd"])
            {
                return Refuse("Login failed: invalid password for user " + uid + ".");
            }

            User = user;
            mDb?.Dispose();
            mDb = mCatalog.Open();
            mCatalog.Remember(mDb, user.Id, "USER");
            mDb.Execute("DROP TABLE IF EXISTS temp.IDENTITY; CREATE TEMP TABLE IDENTITY (USER_NAME TEXT, AUTH_DOMAIN TEXT, AUTH_ID TEXT)", null);
            mDb.Execute("INSERT INTO IDENTITY VALUES (?, ?, ?)", new object[] { user.Name, user.Domain, user.AccountId });
            return new JsonObject { ["ok"] = true, ["user"] = user.Name };
        }

        public void Dispose()
        {
            mDb?.Dispose();
        }
    }
}
