// Stand-in for the Federation Server: its catalog in a SQLite file, with the information views the
// admin client reads, and the directory of users and groups it signs people in from.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using DacEngine;

namespace FedServerStandIn
{
    public class DirectoryUser
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public string Domain { get; set; }
        public string AccountId { get; set; }
        public string Password { get; set; }
        public bool Administrator { get; set; }
        public List<string> Groups { get; set; } = new List<string>();
        public DateTime? Expires { get; set; }
    }

    public class DirectoryFile
    {
        public List<DirectoryUser> Users { get; set; } = new List<DirectoryUser>();
        public List<DirectoryUser> Groups { get; set; } = new List<DirectoryUser>();
    }

    public class Catalog
    {
        /// <summary>
        /// Tables first, then the information views over them; IF NOT EXISTS keeps a store that is
        /// already there.
        /// </summary>
        private const string Schema = @"
CREATE TABLE IF NOT EXISTS T_DATA_SERVICES (NAME TEXT PRIMARY KEY, TYPE TEXT, VERSION TEXT, DOMAIN TEXT, CONFIG TEXT);
CREATE TABLE IF NOT EXISTS T_CATALOGS (NAME TEXT PRIMARY KEY, DATA_SERVICE TEXT, NATIVE_NAME TEXT, CONFIG TEXT);
CREATE TABLE IF NOT EXISTS T_SCHEMAS (CATALOG_NAME TEXT, NAME TEXT, USER_NAME TEXT, CONFIG TEXT, PRIMARY KEY (CATALOG_NAME, NAME));
CREATE TABLE IF NOT EXISTS T_DSNS (NAME TEXT PRIMARY KEY, DATA_SERVICE TEXT, DESCRIPTION TEXT, FORMAT TEXT, DSN_TYPE TEXT,
    OWNER_NAME TEXT, OWNER_ID TEXT, CONTENT TEXT, CONFIG TEXT);
CREATE TABLE IF NOT EXISTS T_PRIVILEGES (DATA_SERVICE TEXT, CATALOG_NAME TEXT, SCHEMA_NAME TEXT, DSN_NAME TEXT,
    GRANTEE TEXT, GRANTEE_ID TEXT, GRANTOR TEXT, GRANTOR_ID TEXT, PRIVILEGE_NAME TEXT COLLATE NOCASE,
    PRIVILEGE_TYPE TEXT COLLATE NOCASE, GRANTABLE TEXT);
CREATE TABLE IF NOT EXISTS T_AUTH_IDS (ID TEXT PRIMARY KEY, TYPE TEXT);
INSERT OR IGNORE INTO T_DATA_SERVICES (NAME, TYPE, VERSION, DOMAIN, CONFIG) VALUES ('__SERVER__', 'SERVER', '', '', '');
DROP TABLE IF EXISTS D_USERS;
CREATE TABLE D_USERS (ID TEXT, NAME TEXT, DOMAIN TEXT, ACCOUNT_ID TEXT, PASSWORD TEXT, ADMIN INTEGER, TYPE TEXT, EXPIRES TIMESTAMP);
DROP TABLE IF EXISTS D_MEMBERS;
CREATE TABLE D_MEMBERS (USER_NAME TEXT, GROUP_NAME TEXT);

CREATE VIEW IF NOT EXISTS DATA_SERVICES AS
    SELECT NAME AS DATA_SERVICE_NAME, TYPE, VERSION, DOMAIN FROM T_DATA_SERVICES;
CREATE VIEW IF NOT EXISTS CONFIG_DATA_SERVICES AS
    SELECT NAME AS DATA_SERVICE_NAME, 1 AS SEQUENCE, CONFIG AS DATA FROM T_DATA_SERVICES WHERE CONFIG <> '';
CREATE VIEW IF NOT EXISTS CATALOGS AS
    SELECT NAME AS CATALOG_NAME, NATIVE_NAME AS NATIVE_CATALOG_NAME, DATA_SERVICE AS DATA_SERVICE_NAME FROM T_CATALOGS;
CREATE VIEW IF NOT EXISTS CONFIG_CATALOGS AS
    SELECT NAME AS CATALOG_NAME, 1 AS SEQUENCE, CONFIG AS DATA FROM T_CATALOGS WHERE CONFIG <> '';
CREATE VIEW IF NOT EXISTS SCHEMAS AS
    SELECT NAME AS SCHEMA_NAME, USER_NAME, CATALOG_NAME FROM T_SCHEMAS;
CREATE VIEW IF NOT EXISTS CONFIG_SCHEMAS AS
    SELECT NAME AS SCHEMA_NAME, CATALOG_NAME, 1 AS SEQUENCE, CONFIG AS DATA FROM T_SCHEMAS WHERE CONFIG <> '';
CREATE VIEW IF NOT EXISTS DATA_SOURCE_NAMES AS
    SELECT DATA_SERVICE AS DATA_SERVICE_NAME, NAME AS DSN_NAME, DESCRIPTION AS ""DESC"", FORMAT, DSN_TYPE, OWNER_NAME, OWNER_ID FROM T_DSNS;
CREATE VIEW IF NOT EXISTS DSN_CONTENT AS
    SELECT NAME AS DSN_NAME, 1 AS SEQUENCE, CONTENT FROM T_DSNS WHERE CONTENT <> '';
CREATE VIEW IF NOT EXISTS CONFIG_DSNS AS
    SELECT NAME AS DSN_NAME, 1 AS SEQUENCE, CONFIG AS DATA FROM T_DSNS WHERE CONFIG <> '';
CREATE VIEW IF NOT EXISTS AUTHORIZATION_IDENTIFIERS AS
    SELECT a.ID AS ID, u.NAME AS NAME, a.TYPE AS TYPE FROM T_AUTH_IDS a LEFT JOIN D_USERS u ON u.ID = a.ID;
CREATE VIEW IF NOT EXISTS USERS AS
    SELECT NAME AS USER_NAME, TYPE, EXPIRES FROM D_USERS;
CREATE VIEW IF NOT EXISTS USER_ACCOUNTS AS
    SELECT NAME AS USER_NAME, ACCOUNT_ID AS USER_ID, DOMAIN AS USER_DOMAIN FROM D_USERS WHERE TYPE <> 'G';
";

        private readonly string mStore;

        public Catalog(string store, string directoryFile)
        {
            mStore = Path.GetFullPath(store);
            DirectoryFile = directoryFile;
            if (!File.Exists(mStore))
            {
                File.WriteAllBytes(mStore, new byte[0]);
            }

            JsonSerializerOptions options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            Directory = JsonSerializer.Deserialize<DirectoryFile>(File.ReadAllText(directoryFile), options);
            using (SqliteDriver db = Open())
            {
                Check(db, db.Execute(Schema + Effective, null));
                foreach (DirectoryUser user in Directory.Users)
                {
                    string type = user.Name == "SYSTEM" ? "R" : "U";
                    Check(db, db.Execute("INSERT INTO D_USERS VALUES (?, ?, ?, ?, ?, ?, ?, ?)", new object[] { user.Id, user.Name, user.Domain,
                        user.AccountId, user.Password, user.Administrator ? 1 : 0, type, (user.Expires ?? DateTime.MinValue).ToString("yyyy-MM-dd HH:mm:ss") }));
                    foreach (string group in user.Groups)
                    {
                        Check(db, db.Execute("INSERT INTO D_MEMBERS VALUES (?, ?)", new object[] { user.Name, group }));
                    }
                }
                foreach (DirectoryUser group in Directory.Groups)
                {
                    Check(db, db.Execute("INSERT INTO D_USERS VALUES (?, ?, ?, ?, NULL, 0, 'G', ?)", new object[] { group.Id, group.Name, group.Domain,
                        group.Name, DateTime.MinValue.ToString("yyyy-MM-dd HH:mm:ss") }));
                }
            }
        }

        /// <summary>
        /// What a grantee holds on each object (HELD), directly or through the server, data
        /// service and catalog above it (SOURCE_OBJECT_LEVEL 0 to 3 from the top) and through its
        /// groups. The explicit views show a grantee's own grants on the object, and those it
        /// inherits from above as INHERITED unless it has its own. The effective views show one
        /// row per object, grantee and privilege: a DENY wins over a GRANT, then the nearest
        /// source (the object before its parents, the grantee before its groups).
        /// </summary>
        private const string Effective = @"
DROP VIEW IF EXISTS GRANTEES;
CREATE VIEW GRANTEES AS
    SELECT NAME AS GRANTEE, NAME AS SOURCE_GRANTEE, CASE TYPE WHEN 'G' THEN 'GROUP' ELSE 'USER' END AS SOURCE_GRANTEE_TYPE FROM D_USERS
    UNION SELECT USER_NAME, GROUP_NAME, 'GROUP' FROM D_MEMBERS
    UNION SELECT NAME, 'PUBLIC', 'GROUP' FROM D_USERS WHERE TYPE <> 'G' AND NAME <> 'PUBLIC';
DROP VIEW IF EXISTS OBJECTS;
CREATE VIEW OBJECTS AS
    SELECT '__SERVER__' AS DATA_SERVICE, NULL AS CATALOG_NAME, NULL AS SCHEMA_NAME, NULL AS DSN_NAME, 0 AS OBJ_LEVEL
    UNION ALL SELECT NAME, NULL, NULL, NULL, 1 FROM T_DATA_SERVICES WHERE NAME <> '__SERVER__'
    UNION ALL SELECT DATA_SERVICE, NAME, NULL, NULL, 2 FROM T_CATALOGS
    UNION ALL SELECT c.DATA_SERVICE, s.CATALOG_NAME, s.NAME, NULL, 3 FROM T_SCHEMAS s LEFT JOIN T_CATALOGS c ON c.NAME = s.CATALOG_NAME
    UNION ALL SELECT DATA_SERVICE, NULL, NULL, NAME, 3 FROM T_DSNS;
DROP VIEW IF EXISTS HELD;
CREATE VIEW HELD AS
    SELECT o.DATA_SERVICE, o.CATALOG_NAME, o.SCHEMA_NAME, o.DSN_NAME, o.OBJ_LEVEL, g.GRANTEE, p.GRANTOR, p.GRANTOR_ID, p.PRIVILEGE_NAME,
        p.PRIVILEGE_TYPE, p.GRANTABLE, g.SOURCE_GRANTEE, g.SOURCE_GRANTEE_TYPE,
        CASE WHEN p.DATA_SERVICE = '__SERVER__' THEN 0 WHEN p.CATALOG_NAME IS NULL AND p.DSN_NAME IS NULL THEN 1
             WHEN p.SCHEMA_NAME IS NULL AND p.DSN_NAME IS NULL THEN 2 ELSE 3 END AS SOURCE_OBJECT_LEVEL
    FROM OBJECTS o JOIN T_PRIVILEGES p
        ON (p.DATA_SERVICE = '__SERVER__' AND p.CATALOG_NAME IS NULL AND p.DSN_NAME IS NULL)
        OR (p.DATA_SERVICE = o.DATA_SERVICE AND p.CATALOG_NAME IS NULL AND p.DSN_NAME IS NULL)
        OR (p.CATALOG_NAME = o.CATALOG_NAME AND p.SCHEMA_NAME IS NULL)
        OR (p.CATALOG_NAME = o.CATALOG_NAME AND p.SCHEMA_NAME = o.SCHEMA_NAME)
        OR (p.DSN_NAME = o.DSN_NAME)
    JOIN GRANTEES g ON g.SOURCE_GRANTEE = p.GRANTEE
    WHERE (o.OBJ_LEVEL = 0 OR p.PRIVILEGE_NAME NOT IN ('ADMINISTER', 'TRACE'))
        AND (o.DSN_NAME IS NULL OR p.PRIVILEGE_NAME = 'CONNECT')
        AND (o.OBJ_LEVEL <= 1 OR o.DSN_NAME IS NOT NULL OR p.PRIVILEGE_NAME NOT IN ('CREATEDSN', 'CONNECT'));
DROP VIEW IF EXISTS PRIVILEGES;
CREATE VIEW PRIVILEGES AS
    SELECT DATA_SERVICE, CATALOG_NAME, SCHEMA_NAME, GRANTEE, GRANTOR, GRANTOR_ID, PRIVILEGE_NAME, PRIVILEGE_TYPE, GRANTABLE,
        CASE WHEN MAX(SOURCE_OBJECT_LEVEL) = OBJ_LEVEL THEN 'NO' ELSE 'YES' END AS INHERITED
    FROM HELD WHERE DSN_NAME IS NULL AND SOURCE_GRANTEE = GRANTEE
    GROUP BY DATA_SERVICE, CATALOG_NAME, SCHEMA_NAME, GRANTEE, PRIVILEGE_NAME;
DROP VIEW IF EXISTS DSN_PRIVILEGES;
CREATE VIEW DSN_PRIVILEGES AS
    SELECT DSN_NAME, GRANTEE, GRANTOR, GRANTOR_ID, PRIVILEGE_NAME, PRIVILEGE_TYPE, GRANTABLE,
        CASE WHEN MAX(SOURCE_OBJECT_LEVEL) = OBJ_LEVEL THEN 'NO' ELSE 'YES' END AS INHERITED
    FROM HELD WHERE DSN_NAME IS NOT NULL AND SOURCE_GRANTEE = GRANTEE
    GROUP BY DSN_NAME, GRANTEE, PRIVILEGE_NAME;
DROP VIEW IF EXISTS WINNING;
CREATE VIEW WINNING AS
    SELECT * FROM (SELECT *, ROW_NUMBER() OVER (PARTITION BY DATA_SERVICE, CATALOG_NAME, SCHEMA_NAME, DSN_NAME, GRANTEE, PRIVILEGE_NAME
        ORDER BY PRIVILEGE_TYPE = 'DENY' DESC, SOURCE_OBJECT_LEVEL DESC, SOURCE_GRANTEE = GRANTEE DESC) AS PICK FROM HELD) WHERE PICK = 1;
DROP VIEW IF EXISTS EFFECTIVE_PRIVILEGES;
CREATE VIEW EFFECTIVE_PRIVILEGES AS
    SELECT DATA_SERVICE, CATALOG_NAME, SCHEMA_NAME, GRANTEE, GRANTOR, GRANTOR_ID, PRIVILEGE_NAME, PRIVILEGE_TYPE, GRANTABLE,
        SOURCE_GRANTEE, SOURCE_GRANTEE_TYPE, SOURCE_OBJECT_LEVEL FROM WINNING WHERE DSN_NAME IS NULL;
DROP VIEW IF EXISTS EFFECTIVE_DSN_PRIVILEGES;
CREATE VIEW EFFECTIVE_DSN_PRIVILEGES AS
    SELECT DSN_NAME, GRANTEE, GRANTOR, GRANTOR_ID, PRIVILEGE_NAME, PRIVILEGE_TYPE, GRANTABLE,
        SOURCE_GRANTEE, SOURCE_GRANTEE_TYPE, SOURCE_OBJECT_LEVEL FROM WINNING WHERE DSN_NAME IS NOT NULL;
";

        public string DirectoryFile { get; private set; }

        public DirectoryFile Directory { get; private set; }

        public SqliteDriver Open()
        {
            return new SqliteDriver(string.Empty, mStore);
        }

        private static void Check(EngineConnection db, int rows)
        {
            if (rows < 0)
            {
                throw new InvalidOperationException(db.Error);
            }
        }

        /// <summary>
        /// A user signs in by account id or name, whatever the case.
        /// </summary>
        public DirectoryUser FindLogin(string uid)
        {
            return Directory.Users.FirstOrDefault(u => string.Equals(u.AccountId, uid, StringComparison.OrdinalIgnoreCase)
                || string.Equals(u.Name, uid, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A user or group by name, or null.
        /// </summary>
        public DirectoryUser FindName(string name, out string type)
        {
            DirectoryUser found = Directory.Users.FirstOrDefault(u => u.Name == name);
            type = found != null ? "USER" : "GROUP";
            return found ?? Directory.Groups.FirstOrDefault(g => g.Name == name);
        }

        /// <summary>
        /// Keeps an authorization identifier the catalog refers to.
        /// </summary>
        public void Remember(EngineConnection db, string id, string type)
        {
            Check(db, db.Execute("INSERT OR IGNORE INTO T_AUTH_IDS (ID, TYPE) VALUES (?, ?)", new object[] { id, type }));
        }
    }
}
