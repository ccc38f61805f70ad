// Stand-in for the native data access engine (DACAPI): its TKTS driver, which reaches a federation
// server (the stand-in in FedServer/) at SERVER:PORT of the connect string. Requests and answers
// are single lines of JSON.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace DacEngine
{
    public class TktsDriver : EngineConnection
    {
        private readonly TcpClient mClient;
        private readonly StreamReader mReader;
        private readonly StreamWriter mWriter;

        /// <summary>
        /// Connects and signs in with UID and PWD, or with the OS account name under SSPI=YES;
        /// throws with the server's message when it refuses.
        /// </summary>
        public TktsDriver(string connectString, ConnectString cs) : base(connectString)
        {
            int port;
            if (!int.TryParse(cs.Get("PORT"), out port))
            {
                port = 2171;
            }
            mClient = new TcpClient(cs.Get("SERVER"), port);
            NetworkStream stream = mClient.GetStream();
            mReader = new StreamReader(stream, new UTF8Encoding(false));
            mWriter = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
            bool sspi = string.Equals(cs.Get("SSPI"), "YES", StringComparison.OrdinalIgnoreCase);
            JsonObject answer = Request(new JsonObject
            {
                ["op"] = "login",
                ["uid"] = cs.Get("UID"),
                ["pwd"] = cs.Get("PWD"),
                ["sspi"] = sspi,
                ["osUser"] = Environment.UserName
            });
            if (answer == null)
            {
                mClient.Dispose();
                throw new IOException(Error);
            }
        }

        public override int SourceType { get { return 2; } }

        public override string DriverName { get { return "REMTS"; } }

        /// <summary>
        /// GARRETRA, in DatabaseEngineTypes.
        /// </summary>
        public override int DbmsType { get { return 7; } }

        /// <summary>
        /// The answer, or null with Error set when the server refuses or the line drops.
        /// </summary>
        public JsonObject Request(JsonObject request)
        {
            try
            {
                mWriter.WriteLine(request.ToJsonString());
                string line = mReader.ReadLine();
                if (line == null)
                {
                    Error = "The server closed the connection.";
                    return null;
                }
                JsonObject answer = JsonNode.Parse(line).AsObject();
                if (!(bool)answer["ok"])
                {
                    Error = (string)answer["error"];
                    return null;
                }
                Error = string.Empty;
                return answer;
            }
            catch (Exception e)
            {
                Error = e.Message;
                return null;
            }
        }

        /// <summary>
        /// The values for the statement's '?' markers travel beside it, as JSON values.
        /// </summary>
        private static JsonArray Args(IList<object> args)
        {
            JsonArray array = new JsonArray();
            foreach (object value in args ?? new object[0])
            {
                array.Add(value == null ? null : JsonValue.Create(value is DateTime dt ? dt.ToString("yyyy-MM-dd HH:mm:ss") : value));
            }
            return array;
        }

        public override EngineCursor Select(string sql, IList<object> args)
        {
            JsonObject answer = Request(new JsonObject { ["op"] = "query", ["sql"] = sql, ["args"] = Args(args) });
            if (answer == null)
            {
                return null;
            }
            if (answer["names"] == null)
            {
                return new EngineCursor(new string[0], new int[0], new object[0][]);
            }
            string[] names = answer["names"].AsArray().Select(n => (string)n).ToArray();
            int[] types = answer["types"].AsArray().Select(n => (int)n).ToArray();
            List<object[]> rows = answer["rows"].AsArray().Select(r => r.AsArray().Select((v, i) => Value(v, types[i])).ToArray()).ToList();
            return new EngineCursor(names, types, rows);
        }

        private static object Value(JsonNode node, int type)
        {
            if (node == null)
            {
                return null;
            }
            switch (type)
            {
                case 1: return node.GetValueKind() == JsonValueKind.Number ? (long)node != 0 : (bool)node;
                case 2: return (long)node;
                case 3: return (double)node;
                case 5: return DateTime.Parse((string)node, System.Globalization.CultureInfo.InvariantCulture);
                default: return node.GetValueKind() == JsonValueKind.String ? (string)node : node.ToJsonString();
            }
        }

        public override int Execute(string sql, IList<object> args)
        {
            JsonObject answer = Request(new JsonObject { ["op"] = "execute", ["sql"] = sql, ["args"] = Args(args) });
            return answer == null ? -1 : (int)answer["rows"];
        }

        public override void Dispose()
        {
            mClient.Dispose();
        }
    }
}
