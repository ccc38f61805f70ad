// Stand-in for the native data access engine (DACAPI): the data source, which registers, saves,
// resolves and opens connections, and the process-wide connection cache.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DacEngine
{
    /// <summary>
    /// Data source types: 0 Null (any), 1 ODBC, 2 DFTK (federation servers), 3 SQLITE.
    /// </summary>
    public class DataSourceEngine
    {
        public const int Null = 0, Odbc = 1, Dftk = 2, Sqlite = 3;

        private static readonly Dictionary<string, string> s_cache = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public DataSourceEngine(int type)
        {
            Type = type;
            Error = string.Empty;
        }

        public int Type { get; private set; }

        public string Error { get; set; }

        private bool Fail(string message)
        {
            Error = message;
            return false;
        }

        #region Connect-string tools
        /// <summary>
        /// The type a connect string names: DFXTYPE first, then a file, else the data source's own.
        /// </summary>
        public int TypeOf(ConnectString cs)
        {
            string dfx = cs.Get("DFXTYPE").ToUpperInvariant();
            if (dfx == "TKTS") return Dftk;
            if (dfx == "ODBC") return Odbc;
            if (dfx == "SQLITE" || FileOf(cs).Length > 0) return Sqlite;
            return Type;
        }

        public static string FileOf(ConnectString cs)
        {
            foreach (string key in new[] { "FILE", "DATABASE", "DBQ" })
            {
                if (cs.Get(key).Length > 0)
                {
                    return cs.Get(key);
                }
            }
            return string.Empty;
        }

        public string Element(string connStr, string element)
        {
            return ConnectString.Decrypt(ConnectString.Parse(connStr).Get(element));
        }

        public string Merge(string connStr, string addStr)
        {
            ConnectString cs = ConnectString.Parse(connStr);
            cs.Merge(ConnectString.Parse(addStr));
            return cs.ToString();
        }

        /// <summary>
        /// Actions: 0 add or modify element, 1 delete it, 2 strip UID and PWD, 3 drop empty
        /// elements.
        /// </summary>
        public string Alter(string connStr, int action, string element, string value)
        {
            ConnectString cs = ConnectString.Parse(connStr);
            switch (action)
            {
                case 0: cs.Set(element, value); break;
                case 1: cs.Remove(element); break;
                case 2: cs.Remove("UID"); cs.Remove("PWD"); break;
                default: cs.Elements.RemoveAll(e => e.Value.Trim().Length == 0); break;
            }
            return cs.ToString();
        }

        public string Printable(string connStr)
        {
            ConnectString cs = ConnectString.Parse(connStr);
            if (cs.Has("PWD"))
            {
                cs.Set("PWD", "********");
            }
            return cs.ToString();
        }

        /// <summary>
        /// Only the credentials are encrypted, so server, DSN and the rest stay readable.
        /// </summary>
        public string Encrypt(string connStr, bool encrypt)
        {
            ConnectString cs = ConnectString.Parse(connStr);
            foreach (string key in new[] { "UID", "PWD" })
            {
                if (cs.Has(key))
                {
                    try
                    {
                        cs.Set(key, encrypt ? ConnectString.Encrypt(cs.Get(key)) : ConnectString.Decrypt(cs.Get(key)));
                    }
                    catch (Exception e)
                    {
                        Fail("The " + key + " value cannot be decrypted: " + e.Message);
                        return null;
                    }
                }
            }
            return cs.ToString();
        }
        #endregion

        #region Registered data sources and saved connections
        public bool CreateRegistered(int type, string name, string desc, string connStr, string domain, string custom, string fileOverride)
        {
            if (string.IsNullOrEmpty(name))
            {
                return Fail("A data source needs a name.");
            }
            string file = Store.RegisteredFile(fileOverride);
            Dictionary<string, RegisteredDsn> map = Store.Read<RegisteredDsn>(file);
            map[name] = new RegisteredDsn { Type = type, Description = desc ?? string.Empty, ConnectString = connStr ?? string.Empty, Domain = domain ?? string.Empty, Custom = custom ?? string.Empty };
            Store.Write(file, map);
            return true;
        }

        public bool DeleteRegistered(string name)
        {
            string file = Store.RegisteredFile(null);
            Dictionary<string, RegisteredDsn> map = Store.Read<RegisteredDsn>(file);
            if (!map.Remove(name))
            {
                return Fail("No data source is registered as " + name + ".");
            }
            Store.Write(file, map);
            return true;
        }

        public RegisteredDsn GetRegistered(string name, string fileOverride)
        {
            RegisteredDsn dsn;
            if (!Store.Read<RegisteredDsn>(Store.RegisteredFile(fileOverride)).TryGetValue(name ?? string.Empty, out dsn))
            {
                Fail("No data source is registered as " + name + ".");
            }
            return dsn;
        }

        /// <summary>
        /// Rows of NAME, DESCRIPTION (the printable connect string), TYPE, CREDENTIALS_FLAG and
        /// USER_DESCRIPTION: the registered data sources of type, all of them for Null.
        /// </summary>
        public EngineCursor List(int type)
        {
            List<object[]> rows = Store.Read<RegisteredDsn>(Store.RegisteredFile(null))
                .Where(p => type == Null || p.Value.Type == type).OrderBy(p => p.Key, StringComparer.OrdinalIgnoreCase)
                .Select(p => new object[] { p.Key, Printable(p.Value.ConnectString), (long)p.Value.Type, ConnectString.Parse(p.Value.ConnectString).Has("PWD") ? 1L : 0L, p.Value.Description })
                .ToList();
            return new EngineCursor(new[] { "NAME", "DESCRIPTION", "TYPE", "CREDENTIALS_FLAG", "USER_DESCRIPTION" }, new[] { 4, 4, 2, 2, 4 }, rows);
        }

        public bool Save(string connStr, int target, int type, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return Fail("A saved connection needs a name.");
            }
            string file = Store.SavedFile(target);
            Dictionary<string, string> map = Store.Read<string>(file);
            map[Store.SavedKey(type, name)] = connStr ?? string.Empty;
            Store.Write(file, map);
            return true;
        }

        /// <summary>
        /// Type Null finds the connection saved under any type.
        /// </summary>
        public string GetSaved(string name, int type, int target)
        {
            Dictionary<string, string> map = Store.Read<string>(Store.SavedFile(target));
            string found;
            if (map.TryGetValue(Store.SavedKey(type, name), out found))
            {
                return found;
            }
            found = type != Null ? null : map.Where(p => p.Key.EndsWith("|" + name, StringComparison.OrdinalIgnoreCase)).Select(p => p.Value).FirstOrDefault();
            if (found == null)
            {
                Fail("No connection is saved as " + name + ".");
            }
            return found;
        }

        public bool DeleteSaved(int type, int target, string name)
        {
            string file = Store.SavedFile(target);
            Dictionary<string, string> map = Store.Read<string>(file);
            if (!map.Remove(Store.SavedKey(type, name)))
            {
                return Fail("No connection is saved as " + name + ".");
            }
            Store.Write(file, map);
            return true;
        }

        /// <summary>
        /// Writes the connection as a one-line file, DSN first.
        /// </summary>
        public bool SaveToFile(string connStr, string fileName, string name)
        {
            try
            {
                ConnectString cs = new ConnectString();
                if (!string.IsNullOrEmpty(name))
                {
                    cs.Set("DSN", name);
                }
                cs.Merge(ConnectString.Parse(connStr));
                File.WriteAllText(fileName, cs.ToString() + Environment.NewLine);
                return true;
            }
            catch (Exception e)
            {
                return Fail(e.Message);
            }
        }

        /// <summary>
        /// The connect string saved for name, else the one it was registered with.
        /// </summary>
        public string ConnectStringOf(string name, int type)
        {
            string saved = GetSaved(name, type, 0) ?? GetSaved(name, type, 1);
            if (saved != null)
            {
                return saved;
            }
            RegisteredDsn dsn = GetRegistered(name, null);
            return dsn == null ? string.Empty : dsn.ConnectString;
        }

        /// <summary>
        /// The DSN of the system catalog of a data source: "parent.dsn", or dsn alone.
        /// </summary>
        public string SyscatDsn(string parent, string dsn)
        {
            return string.IsNullOrEmpty(parent) ? dsn : parent + "." + dsn;
        }

        /// <summary>
        /// Expands DSN=name from the registered data source and, unless noSaved, from saved
        /// connections; elements given in connStr win. It is resolved when a driver can open it.
        /// </summary>
        public bool Resolve(string connStr, out string connStrOut, out bool haveCreds, bool noSaved)
        {
            ConnectString given = ConnectString.Parse(connStr);
            ConnectString cs = new ConnectString();
            string name = given.Get("DSN");
            if (name.Length > 0)
            {
                RegisteredDsn dsn = GetRegistered(name, null);
                string saved = noSaved ? null : (GetSaved(name, Null, 0) ?? GetSaved(name, Null, 1));
                if (dsn != null)
                {
                    cs.Merge(ConnectString.Parse(dsn.ConnectString));
                }
                if (saved != null)
                {
                    cs.Merge(ConnectString.Parse(saved));
                }
            }
            cs.Merge(given);
            cs = ConnectString.Parse(Encrypt(cs.ToString(), false));
            connStrOut = cs.ToString();
            haveCreds = cs.Has("PWD") || string.Equals(cs.Get("SSPI"), "YES", StringComparison.OrdinalIgnoreCase);
            int type = TypeOf(cs);
            if (type == Sqlite && FileOf(cs).Length > 0 || type == Dftk && cs.Get("SERVER").Length > 0)
            {
                Error = string.Empty;
                return true;
            }
            return Fail("The connection names no database file or server: " + Printable(connStrOut));
        }
        #endregion

        #region Connecting
        public EngineConnection Connect(string connStr)
        {
            string resolved;
            bool haveCreds;
            if (!Resolve(connStr, out resolved, out haveCreds, false))
            {
                return null;
            }
            ConnectString cs = ConnectString.Parse(resolved);
            try
            {
                if (TypeOf(cs) == Sqlite)
                {
                    string file = FileOf(cs);
                    if (!File.Exists(file))
                    {
                        Fail("The database file does not exist: " + file);
                        return null;
                    }
                    return new SqliteDriver(resolved, file);
                }
                return new TktsDriver(resolved, cs);
            }
            catch (Exception e)
            {
                Fail(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Connects with the connect string cached for the DSN, else resolves the DSN, and caches
        /// what connected.
        /// </summary>
        public EngineConnection ConnectWithCache(string dsnName, int type)
        {
            string key = Store.SavedKey(type, dsnName);
            string cached;
            lock (s_cache)
            {
                s_cache.TryGetValue(key, out cached);
            }
            EngineConnection connection = Connect(cached ?? ("DSN=" + dsnName + ";"));
            if (connection != null)
            {
                UpdateCache(dsnName, type, connection.ConnectString);
            }
            return connection;
        }

        public static void UpdateCache(string dsnName, int type, string connStr)
        {
            lock (s_cache)
            {
                s_cache[Store.SavedKey(type, dsnName)] = connStr;
            }
        }

        public static void ClearCache(string dsnName, int type)
        {
            lock (s_cache)
            {
                s_cache.Remove(Store.SavedKey(type, dsnName));
            }
        }

        public static void ClearCache()
        {
            lock (s_cache)
            {
                s_cache.Clear();
            }
        }

        /// <summary>
        /// Drops user and password from every cached connection.
        /// </summary>
        public static void ClearCredentials()
        {
            lock (s_cache)
            {
                foreach (string key in s_cache.Keys.ToList())
                {
                    ConnectString cs = ConnectString.Parse(s_cache[key]);
                    cs.Remove("UID");
                    cs.Remove("PWD");
                    s_cache[key] = cs.ToString();
                }
            }
        }
        #endregion
    }
}
