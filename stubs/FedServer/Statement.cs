// Stand-in for the Federation Server: the statements the admin client sends (CREATE, ALTER, DROP
// of data services, catalogs, schemas and DSNs; GRANT, DENY and REVOKE; ALTER SERVER; DROP
// AUTHORIZATION), applied to the catalog.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DacEngine;
using FendeVel.Platform.General;

namespace FedServerStandIn
{
    public class Statement
    {
        private static readonly string[] TablePrivileges = { "SELECT", "UPDATE", "INSERT", "DELETE", "CREATETABLE", "ALTERTABLE", "DROPTABLE" };
        private static readonly string[] ServicePrivileges = TablePrivileges.Concat(new[] { "CREATEDSN", "REFERENCES", "CONNECT" }).ToArray();
        private static readonly string[] ServerPrivileges = ServicePrivileges.Concat(new[] { "ADMINISTER", "TRACE" }).ToArray();
        private static readonly string[] CatalogPrivileges = TablePrivileges.Concat(new[] { "REFERENCES" }).ToArray();
        private static readonly string[] DsnPrivileges = { "CONNECT" };

        private readonly Catalog mCatalog;
        private readonly SqliteDriver mDb;
        private readonly DirectoryUser mUser;
        private readonly List<string> mTokens;
        private int mPos;

        public Statement(Catalog catalog, SqliteDriver db, DirectoryUser user, string sql)
        {
            mCatalog = catalog;
            mDb = db;
            mUser = user;
            mTokens = Tokenize(sql);
        }

        #region Tokens
        /// <summary>
        /// Words, "quoted names" and 'strings' (kept with their quotes, doubled quotes undone) and
        /// single punctuation marks.
        /// </summary>
        private static List<string> Tokenize(string sql)
        {
            List<string> tokens = new List<string>();
            int i = 0;
            while (i < sql.Length)
            {
                char ch = sql[i];
                if (char.IsWhiteSpace(ch))
                {
                    i++;
                }
                else if (ch == '"' || ch == '\'')
                {
                    StringBuilder sb = new StringBuilder().Append(ch);
                    i++;
                    while (i < sql.Length)
                    {
                        if (sql[i] == ch && i + 1 < sql.Length && sql[i + 1] == ch)
                        {
                            sb.Append(ch);
                            i += 2;
                        }
                        else if (sql[i] == ch)
                        {
                            i++;
                            break;
                        }
                        else
                        {
                            sb.Append(sql[i++]);
                        }
                    }
                    tokens.Add(sb.ToString());
                }
                else if (char.IsLetterOrDigit(ch) || ch == '_')
                {
                    int start = i;
                    while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_'))
                    {
                        i++;
                    }
                    tokens.Add(sql.Substring(start, i - start));
                }
                else
                {
                    tokens.Add(ch.ToString());
                    i++;
                }
            }
            return tokens;
        }

        private string Peek { get { return mPos < mTokens.Count ? mTokens[mPos] : string.Empty; } }

        private bool Accept(params string[] words)
        {
            for (int i = 0; i < words.Length; i++)
            {
                if (mPos + i >= mTokens.Count || !string.Equals(mTokens[mPos + i], words[i], StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            mPos += words.Length;
            return true;
        }

        private void Expect(params string[] words)
        {
            if (!Accept(words))
            {
                throw Error("Syntax error: expected " + string.Join(" ", words) + " near '" + Peek + "'.");
            }
        }

        private static Exception Error(string message)
        {
            return new InvalidOperationException(message);
        }

        /// <summary>
        /// A quoted or plain name.
        /// </summary>
        private string Name()
        {
            string token = Peek;
            if (token.Length == 0 || token == "{" || token == "'" || token == "\"" || (!token.StartsWith("\"") && !char.IsLetterOrDigit(token[0]) && token[0] != '_'))
            {
                throw Error("Syntax error: a name is expected near '" + token + "'.");
            }
            mPos++;
            return token.StartsWith("\"") ? token.Substring(1) : token;
        }

        private string Text()
        {
            if (!Peek.StartsWith("'"))
            {
                throw Error("Syntax error: a string is expected near '" + Peek + "'.");
            }
            return mTokens[mPos++].Substring(1);
        }

        private void End()
        {
            if (Accept("AS", "ADMINISTRATOR"))
            {
                if (!mUser.Administrator)
                {
                    throw Error("User " + mUser.Name + " is not an administrator.");
                }
            }
            if (mPos < mTokens.Count)
            {
                throw Error("Syntax error near '" + Peek + "'.");
            }
        }
        #endregion

        #region Helpers
        private int Exec(string sql, params object[] args)
        {
            int rows = mDb.Execute(sql, args);
            if (rows < 0)
            {
                throw Error(mDb.Error);
            }
            return rows;
        }

        private object Scalar(string sql, params object[] args)
        {
            using (EngineCursor cursor = mDb.Select(sql, args))
            {
                if (cursor == null)
                {
                    throw Error(mDb.Error);
                }
                return cursor.Next() == EngineCursor.Success ? cursor.Value(0) : null;
            }
        }

        private void Must(bool exists, string what, string name)
        {
            if (!exists)
            {
                throw Error(what + " \"" + name + "\" does not exist.");
            }
        }

        private void Unique(bool exists, string what, string name)
        {
            if (exists)
            {
                throw Error(what + " \"" + name + "\" already exists.");
            }
        }

        private bool Exists(string table, string name)
        {
            return Scalar("SELECT 1 FROM " + table + " WHERE NAME = ?", name) != null;
        }

        /// <summary>
        /// Applies a {...} option list, if one follows, to the stored option text.
        /// </summary>
        private string Options(string config)
        {
            if (!Accept("{"))
            {
                return config;
            }
            Accept("OPTIONS");
            ConfigProperty root = new ConfigProperty();
            if (!string.IsNullOrEmpty(config))
            {
                root.Value = config;
            }
            bool first = true;
            while (!Accept("}"))
            {
                if (mPos >= mTokens.Count)
                {
                    throw Error("Syntax error: the option list is not closed.");
                }
                if (Accept(",") == first)
                {
                    throw Error("Syntax error: a comma stands only between two options.");
                }
                first = false;
                bool drop = Accept("DROP");
                if (!drop)
                {
                    if (!Accept("ADD") && !Accept("SET"))
                    {
                        Accept("XSET");
                    }
                }
                string key = Name().ToUpperInvariant();
                if (drop)
                {
                    if (Peek == "(" || Peek.StartsWith("'"))
                    {
                        OptionValue();
                    }
                    root.Remove(key);
                    continue;
                }
                string value = OptionValue();
                if (root.Contains(key))
                {
                    root.Set(key, value);
                }
                else
                {
                    root.Add(key, value);
                }
            }
            return root.ToPropertyString();
        }

        /// <summary>
        /// 'text', a name, or a list in parentheses: of options, as (PORT '1521', HOST 'db'), or of
        /// choices, as (API,SQL).
        /// </summary>
        private string OptionValue()
        {
            if (Peek.StartsWith("'"))
            {
                return Text();
            }
            if (!Accept("("))
            {
                return (Peek == "," || Peek == "}") ? string.Empty : Name();
            }
            List<string> parts = new List<string>();
            bool nested = false;
            while (!Accept(")"))
            {
                if (Accept(","))
                {
                    continue;
                }
                string word = Name();
                if (Peek != "," && Peek != ")")
                {
                    nested = true;
                    parts.Add(word.ToUpperInvariant() + "=" + OptionValue() + ";");
                }
                else
                {
                    parts.Add(word);
                }
            }
            return nested ? "(" + string.Join(" ", parts) + ")" : string.Join(",", parts);
        }
        #endregion

        /// <summary>
        /// Applies the statement; the count of catalog rows it changed.
        /// </summary>
        public int Run()
        {
            if (Accept("CREATE"))
            {
                return Create();
            }
            if (Accept("ALTER"))
            {
                return Alter();
            }
            if (Accept("DROP"))
            {
                return Drop();
            }
            foreach (string verb in new[] { "GRANT", "DENY", "REVOKE" })
            {
                if (Accept(verb))
                {
                    return Privilege(verb);
                }
            }
            throw Error("Syntax error: unknown statement '" + Peek + "'.");
        }

        private int Create()
        {
            if (Accept("DATA", "SERVICE"))
            {
                string name = Name();
                Unique(Exists("T_DATA_SERVICES", name), "Data service", name);
                Expect("TYPE");
                string type = Name().ToUpperInvariant();
                string catalog = null, domain = string.Empty, version = string.Empty;
                while (true)
                {
                    if (Accept("CATALOG")) catalog = Name();
                    else if (Accept("DOMAIN")) domain = Name();
                    else if (Accept("VERSION")) version = Text();
                    else break;
                }
                string config = Options(string.Empty);
                End();
                int rows = Exec("INSERT INTO T_DATA_SERVICES VALUES (?, ?, ?, ?, ?)", name, type, version, domain, config);
                if (catalog != null && !Exists("T_CATALOGS", catalog))
                {
                    rows += Exec("INSERT INTO T_CATALOGS VALUES (?, ?, '', '')", catalog, name);
                }
                return rows;
            }
            if (Accept("CATALOG"))
            {
                string name = Name();
                Unique(Exists("T_CATALOGS", name), "Catalog", name);
                Expect("UNDER");
                string service = Name();
                Must(Exists("T_DATA_SERVICES", service), "Data service", service);
                string native = Accept("NATIVE", "NAME") ? Name() : string.Empty;
                string config = Options(string.Empty);
                End();
                return Exec("INSERT INTO T_CATALOGS VALUES (?, ?, ?, ?)", name, service, native, config);
            }
            if (Accept("SCHEMA"))
            {
                string catalog = Name();
                Expect(".");
                string name = Name();
                Must(Exists("T_CATALOGS", catalog), "Catalog", catalog);
                Unique(Scalar("SELECT 1 FROM T_SCHEMAS WHERE CATALOG_NAME = ? AND NAME = ?", catalog, name) != null, "Schema", name);
                string config = Options(string.Empty);
                End();
                return Exec("INSERT INTO T_SCHEMAS VALUES (?, ?, ?, ?)", catalog, name, mUser.Name, config);
            }
            if (Accept("DSN"))
            {
                string name = Name();
                Unique(Exists("T_DSNS", name), "DSN", name);
                Expect("UNDER");
                string service = Name();
                Must(Exists("T_DATA_SERVICES", service), "Data service", service);
                string desc = Accept("DESC") ? Text() : string.Empty;
                Expect("CONNECT");
                string content = Peek.StartsWith("'") ? Text() : string.Empty;
                string config = Options(string.Empty);
                End();
                mCatalog.Remember(mDb, mUser.Id, "USER");
                return Exec("INSERT INTO T_DSNS VALUES (?, ?, ?, 'CONNECT', 'CONNECT', ?, ?, ?, ?)", name, service, desc, mUser.Name, mUser.Id, content, config);
            }
            throw Error("Syntax error: unknown object to create near '" + Peek + "'.");
        }

        private int Alter()
        {
            if (Accept("SERVER"))
            {
                string config = (string)Scalar("SELECT CONFIG FROM T_DATA_SERVICES WHERE NAME = '__SERVER__'");
                config = Options(config);
                End();
                return Exec("UPDATE T_DATA_SERVICES SET CONFIG = ? WHERE NAME = '__SERVER__'", config);
            }
            if (Accept("DATA", "SERVICE"))
            {
                string name = Name();
                Must(Exists("T_DATA_SERVICES", name), "Data service", name);
                if (Accept("RENAME", "TO"))
                {
                    string to = Name();
                    End();
                    Unique(Exists("T_DATA_SERVICES", to), "Data service", to);
                    Exec("UPDATE T_CATALOGS SET DATA_SERVICE = ? WHERE DATA_SERVICE = ?", to, name);
                    Exec("UPDATE T_DSNS SET DATA_SERVICE = ? WHERE DATA_SERVICE = ?", to, name);
                    Exec("UPDATE T_PRIVILEGES SET DATA_SERVICE = ? WHERE DATA_SERVICE = ?", to, name);
                    return Exec("UPDATE T_DATA_SERVICES SET NAME = ? WHERE NAME = ?", to, name);
                }
                int rows = 0;
                while (true)
                {
                    if (Accept("CATALOG"))
                    {
                        string catalog = Name();
                        if (!Exists("T_CATALOGS", catalog))
                        {
                            rows += Exec("INSERT INTO T_CATALOGS VALUES (?, ?, '', '')", catalog, name);
                        }
                    }
                    else if (Accept("DOMAIN"))
                    {
                        rows += Exec("UPDATE T_DATA_SERVICES SET DOMAIN = ? WHERE NAME = ?", Name(), name);
                    }
                    else break;
                }
                string config = Options((string)Scalar("SELECT CONFIG FROM T_DATA_SERVICES WHERE NAME = ?", name));
                End();
                return rows + Exec("UPDATE T_DATA_SERVICES SET CONFIG = ? WHERE NAME = ?", config, name);
            }
            if (Accept("CATALOG"))
            {
                string name = Name();
                Must(Exists("T_CATALOGS", name), "Catalog", name);
                if (Accept("RENAME", "TO"))
                {
                    string to = Name();
                    End();
                    Unique(Exists("T_CATALOGS", to), "Catalog", to);
                    Exec("UPDATE T_SCHEMAS SET CATALOG_NAME = ? WHERE CATALOG_NAME = ?", to, name);
                    Exec("UPDATE T_PRIVILEGES SET CATALOG_NAME = ? WHERE CATALOG_NAME = ?", to, name);
                    return Exec("UPDATE T_CATALOGS SET NAME = ? WHERE NAME = ?", to, name);
                }
                string native = Accept("NATIVE", "NAME") ? Name() : (string)Scalar("SELECT NATIVE_NAME FROM T_CATALOGS WHERE NAME = ?", name);
                string config = Options((string)Scalar("SELECT CONFIG FROM T_CATALOGS WHERE NAME = ?", name));
                End();
                return Exec("UPDATE T_CATALOGS SET NATIVE_NAME = ?, CONFIG = ? WHERE NAME = ?", native, config, name);
            }
            if (Accept("SCHEMA"))
            {
                string catalog = Name();
                Expect(".");
                string name = Name();
                object config = Scalar("SELECT CONFIG FROM T_SCHEMAS WHERE CATALOG_NAME = ? AND NAME = ?", catalog, name);
                Must(config != null, "Schema", catalog + "\".\"" + name);
                if (Accept("RENAME", "TO"))
                {
                    string to = Name();
                    End();
                    Exec("UPDATE T_PRIVILEGES SET SCHEMA_NAME = ? WHERE CATALOG_NAME = ? AND SCHEMA_NAME = ?", to, catalog, name);
                    return Exec("UPDATE T_SCHEMAS SET NAME = ? WHERE CATALOG_NAME = ? AND NAME = ?", to, catalog, name);
                }
                string options = Options((string)config);
                End();
                return Exec("UPDATE T_SCHEMAS SET CONFIG = ? WHERE CATALOG_NAME = ? AND NAME = ?", options, catalog, name);
            }
            if (Accept("DSN"))
            {
                string name = Name();
                Must(Exists("T_DSNS", name), "DSN", name);
                if (Accept("RENAME", "TO"))
                {
                    string to = Name();
                    End();
                    Unique(Exists("T_DSNS", to), "DSN", to);
                    Exec("UPDATE T_PRIVILEGES SET DSN_NAME = ? WHERE DSN_NAME = ?", to, name);
                    return Exec("UPDATE T_DSNS SET NAME = ? WHERE NAME = ?", to, name);
                }
                string desc = Accept("DESC") ? Text() : string.Empty;
                Expect("CONNECT");
                string content = Peek.StartsWith("'") ? Text() : string.Empty;
                string config = Options((string)Scalar("SELECT CONFIG FROM T_DSNS WHERE NAME = ?", name));
                End();
                return Exec("UPDATE T_DSNS SET DESCRIPTION = ?, CONTENT = ?, CONFIG = ? WHERE NAME = ?", desc, content, config, name);
            }
            throw Error("Syntax error: unknown object to alter near '" + Peek + "'.");
        }

        private int Drop()
        {
            if (Accept("DATA", "SERVICE"))
            {
                string name = Name();
                End();
                Must(Exists("T_DATA_SERVICES", name) && name != "__SERVER__", "Data service", name);
                int rows = Exec("DELETE FROM T_SCHEMAS WHERE CATALOG_NAME IN (SELECT NAME FROM T_CATALOGS WHERE DATA_SERVICE = ?)", name);
                rows += Exec("DELETE FROM T_CATALOGS WHERE DATA_SERVICE = ?", name);
                rows += Exec("DELETE FROM T_DSNS WHERE DATA_SERVICE = ?", name);
                rows += Exec("DELETE FROM T_PRIVILEGES WHERE DATA_SERVICE = ?", name);
                return rows + Exec("DELETE FROM T_DATA_SERVICES WHERE NAME = ?", name);
            }
            if (Accept("CATALOG"))
            {
                string name = Name();
                End();
                Must(Exists("T_CATALOGS", name), "Catalog", name);
                int rows = Exec("DELETE FROM T_SCHEMAS WHERE CATALOG_NAME = ?", name);
                rows += Exec("DELETE FROM T_PRIVILEGES WHERE CATALOG_NAME = ?", name);
                return rows + Exec("DELETE FROM T_CATALOGS WHERE NAME = ?", name);
            }
            if (Accept("SCHEMA"))
            {
                string catalog = Name();
                Expect(".");
                string name = Name();
                End();
                Exec("DELETE FROM T_PRIVILEGES WHERE CATALOG_NAME = ? AND SCHEMA_NAME = ?", catalog, name);
                int rows = Exec("DELETE FROM T_SCHEMAS WHERE CATALOG_NAME = ? AND NAME = ?", catalog, name);
                Must(rows > 0, "Schema", catalog + "\".\"" + name);
                return rows;
            }
            if (Accept("DSN"))
            {
                string name = Name();
                End();
                Must(Exists("T_DSNS", name), "DSN", name);
                Exec("DELETE FROM T_PRIVILEGES WHERE DSN_NAME = ?", name);
                return Exec("DELETE FROM T_DSNS WHERE NAME = ?", name);
            }
            if (Accept("AUTHORIZATION"))
            {
                string id = Name();
                Must(Scalar("SELECT 1 FROM T_AUTH_IDS WHERE ID = ?", id) != null, "Authorization identifier", id);
                int rows = 0;
                if (Accept("TRANSFER", "TO"))
                {
                    string to = Name();
                    End();
                    string type;
                    DirectoryUser owner = mCatalog.FindName(to, out type);
                    Must(owner != null, "User", to);
                    mCatalog.Remember(mDb, owner.Id, type);
                    rows += Exec("UPDATE T_DSNS SET OWNER_NAME = ?, OWNER_ID = ? WHERE OWNER_ID = ?", owner.Name, owner.Id, id);
                    rows += Exec("UPDATE T_PRIVILEGES SET GRANTOR = ?, GRANTOR_ID = ? WHERE GRANTOR_ID = ?", owner.Name, owner.Id, id);
                }
                else
                {
                    Expect("FORCE");
                    End();
                    rows += Exec("DELETE FROM T_PRIVILEGES WHERE DSN_NAME IN (SELECT NAME FROM T_DSNS WHERE OWNER_ID = ?)", id);
                    rows += Exec("DELETE FROM T_DSNS WHERE OWNER_ID = ?", id);
                    rows += Exec("DELETE FROM T_PRIVILEGES WHERE GRANTOR_ID = ? OR GRANTEE_ID = ?", id, id);
                }
                return rows + Exec("DELETE FROM T_AUTH_IDS WHERE ID = ?", id);
            }
            throw Error("Syntax error: unknown object to drop near '" + Peek + "'.");
        }

        /// <summary>
        /// GRANT, DENY or REVOKE of ALL or a list of privileges ON SERVER or on an object, TO or
        /// FROM a user or group of the directory.
        /// </summary>
        private int Privilege(string verb)
        {
            List<string> names = new List<string>();
            bool all = Accept("ALL");
            while (!all && !Accept("ON"))
            {
                if (!Accept(","))
                {
                    names.Add(Name().ToUpperInvariant());
                }
                if (mPos >= mTokens.Count)
                {
                    throw Error("Syntax error: ON is expected.");
                }
            }
            if (all)
            {
                Expect("ON");
            }

            string service = null, catalog = null, schema = null, dsn = null;
            string[] allowed = CatalogPrivileges;
            if (Accept("SERVER"))
            {
                service = "__SERVER__";
                allowed = ServerPrivileges;
            }
            else if (Accept("DATA", "SERVICE"))
            {
                allowed = ServicePrivileges;
                service = Name();
                Must(Exists("T_DATA_SERVICES", service), "Data service", service);
            }
            else if (Accept("CATALOG"))
            {
                catalog = Name();
                service = (string)Scalar("SELECT DATA_SERVICE FROM T_CATALOGS WHERE NAME = ?", catalog);
                Must(service != null, "Catalog", catalog);
            }
            else if (Accept("SCHEMA"))
            {
                catalog = Name();
                Expect(".");
                schema = Name();
                Must(Scalar("SELECT 1 FROM T_SCHEMAS WHERE CATALOG_NAME = ? AND NAME = ?", catalog, schema) != null, "Schema", schema);
                service = (string)Scalar("SELECT DATA_SERVICE FROM T_CATALOGS WHERE NAME = ?", catalog);
            }
            else if (Accept("DSN"))
            {
                allowed = DsnPrivileges;
                dsn = Name();
                service = (string)Scalar("SELECT DATA_SERVICE FROM T_DSNS WHERE NAME = ?", dsn);
                Must(service != null, "DSN", dsn);
            }
            else
            {
                throw Error("Syntax error: unknown object near '" + Peek + "'.");
            }

            if (!Accept(verb == "REVOKE" ? "FROM" : "TO"))
            {
                throw Error("Syntax error: " + (verb == "REVOKE" ? "FROM" : "TO") + " is expected near '" + Peek + "'.");
            }
            string granteeName = Name();
            End();
            string granteeType;
            DirectoryUser grantee = mCatalog.FindName(granteeName, out granteeType);
            Must(grantee != null, "User or group", granteeName);
            foreach (string name in names)
            {
                if (!allowed.Contains(name))
                {
                    throw Error("Privilege " + name + " does not apply here.");
                }
            }
            if (all)
            {
                names = allowed.ToList();
            }

            mCatalog.Remember(mDb, grantee.Id, granteeType);
            mCatalog.Remember(mDb, mUser.Id, "USER");
            const string Where = "COALESCE(DATA_SERVICE, '') = COALESCE(?, '') AND COALESCE(CATALOG_NAME, '') = COALESCE(?, '') " +
                "AND COALESCE(SCHEMA_NAME, '') = COALESCE(?, '') AND COALESCE(DSN_NAME, '') = COALESCE(?, '') AND GRANTEE = ? AND PRIVILEGE_NAME = ?";
            int rows = 0;
            foreach (string name in names)
            {
                rows += Exec("DELETE FROM T_PRIVILEGES WHERE " + Where, service, catalog, schema, dsn, grantee.Name, name);
                if (verb != "REVOKE")
                {
                    rows += Exec("INSERT INTO T_PRIVILEGES VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, 'NO')",
                        service, catalog, schema, dsn, grantee.Name, grantee.Id, mUser.Name, mUser.Id, name, verb);
                }
            }
            return rows;
        }
    }
}
