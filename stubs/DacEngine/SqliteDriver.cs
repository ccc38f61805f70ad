// Stand-in for the native data access engine (DACAPI): its driver for SQLite database files,
// handed on to Microsoft.Data.Sqlite.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace DacEngine
{
    /// <summary>
    /// SQLite has no schemas: its databases (main and any attached) are the catalogs, and schema
    /// arguments are ignored.
    /// </summary>
    public class SqliteDriver : EngineConnection
    {
        private readonly SqliteConnection mConnection;
        private SqliteTransaction mTransaction;
        private string mCatalog = "main";
        private int mCommitEvery;
        private int mPending;

        public SqliteDriver(string connectString, string file) : base(connectString)
        {
            mConnection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file }.ToString());
            mConnection.Open();
        }

        public override int SourceType { get { return 3; } }

        public override string DriverName { get { return "SQLITE"; } }

        public static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Turns each '?' outside quotes into a numbered parameter, ?1, ?2 and so on.
        /// </summary>
        public static string NumberMarkers(string sql, out int count)
        {
            StringBuilder sb = new StringBuilder();
            char quote = '\0';
            count = 0;
            foreach (char ch in sql)
            {
                if (quote != '\0')
                {
                    quote = ch == quote ? '\0' : quote;
                }
                else if (ch == '\'' || ch == '"')
                {
                    quote = ch;
                }
                else if (ch == '?')
                {
                    sb.Append('?').Append(++count);
                    continue;
                }
                sb.Append(ch);
            }

            return sb.ToString();
        }

        private SqliteCommand Command(string sql, IList<object> args)
        {
            int count;
            SqliteCommand cmd = mConnection.CreateCommand();
            cmd.CommandText = NumberMarkers(sql, out count);
            cmd.Transaction = mTransaction;
            for (int i = 0; i < count; i++)
            {
                object value = (args != null && i < args.Count) ? args[i] : null;
                cmd.Parameters.AddWithValue("?" + (i + 1), value ?? DBNull.Value);
            }

            return cmd;
        }

        public override EngineCursor Select(string sql, IList<object> args)
        {
            SqliteCommand cmd = null;
            try
            {
                cmd = Command(sql, args);
                SqliteDataReader reader = cmd.ExecuteReader();
                string[] names = new string[reader.FieldCount];
                int[] types = new int[reader.FieldCount];
                for (int i = 0; i < names.Length; i++)
                {
                    names[i] = reader.GetName(i);
                    types[i] = EngineCursor.TypeOfDeclared(reader.GetDataTypeName(i));
                }

                return new EngineCursor(names, types, Rows(reader, types), cmd);
            }
            catch (Exception e)
            {
                cmd?.Dispose();
                Error = e.Message;
                return null;
            }
        }

        private static IEnumerable<object[]> Rows(SqliteDataReader reader, int[] types)
        {
            using (reader)
            {
                while (reader.Read())
                {
                    object[] row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    for (int i = 0; i < row.Length; i++)
                    {
                        if (types[i] == 0)
                        {
                            types[i] = EngineCursor.TypeOfValue(row[i]);
                        }
                        if (types[i] == 1 && row[i] is long l)
                        {
                            row[i] = l != 0;
                        }
                        if (types[i] == 5 && row[i] is string s && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dt))
                        {
                            row[i] = dt;
                        }
                    }
                    yield return row;
                }
            }
        }

        public override int Execute(string sql, IList<object> args)
        {
            try
            {
                using (SqliteCommand cmd = Command(sql, args))
                {
                    int rows = Math.Max(cmd.ExecuteNonQuery(), 0);
                    Counted(rows);
                    return rows;
                }
            }
            catch (Exception e)
            {
                Error = e.Message;
                return -1;
            }
        }

        private void Counted(int rows)
        {
            mPending += rows;
            if (mCommitEvery > 0 && mPending >= mCommitEvery)
            {
                mTransaction.Commit();
                mTransaction = mConnection.BeginTransaction();
                mPending = 0;
            }
        }

        /// <summary>
        /// With n above 0, changes are committed each time n rows have changed; 0 commits what is
        /// pending and stops.
        /// </summary>
        public bool SetCommitEvery(int n)
        {
            if (n < 0)
            {
                return Fail("The commit count can't be negative.");
            }
            if (mCommitEvery > 0 && mTransaction != null)
            {
                mTransaction.Commit();
                mTransaction = null;
            }
            mCommitEvery = n;
            mPending = 0;
            return n == 0 || BeginTransaction();
        }

        public override bool BeginTransaction()
        {
            if (mTransaction != null)
            {
                return Fail("A transaction is already open.");
            }
            mTransaction = mConnection.BeginTransaction();
            return true;
        }

        public override bool EndTransaction(bool commit)
        {
            if (mTransaction == null)
            {
                return Fail("No transaction is open.");
            }
            if (commit)
            {
                mTransaction.Commit();
            }
            else
            {
                mTransaction.Rollback();
            }
            mTransaction = null;
            mCommitEvery = 0;
            return true;
        }

        private List<object[]> Query(string sql, params object[] args)
        {
            EngineCursor cursor = Select(sql, args);
            List<object[]> rows = new List<object[]>();
            if (cursor == null)
            {
                return rows;
            }
            using (cursor)
            {
                while (cursor.Next() == EngineCursor.Success)
                {
                    rows.Add(Enumerable.Range(0, cursor.Names.Length).Select(cursor.Value).ToArray());
                }
            }

            return rows;
        }

        private static EngineCursor List(string names, string types, IEnumerable<object[]> rows)
        {
            return new EngineCursor(names.Split(','), types.Select(c => c - '0').ToArray(), rows.ToList());
        }

        private static bool Like(string filter, string value)
        {
            if (string.IsNullOrEmpty(filter) || filter == "%")
            {
                return true;
            }
            string pattern = "^" + Regex.Escape(filter).Replace("%", ".*").Replace("_", ".") + "$";
            return Regex.IsMatch(value ?? string.Empty, pattern, RegexOptions.IgnoreCase);
        }

        private string Catalog(string catalog)
        {
            return string.IsNullOrEmpty(catalog) ? mCatalog : catalog;
        }

        private List<string> Catalogs()
        {
            return Query("PRAGMA database_list").Select(r => (string)r[1]).Where(n => n != "temp").ToList();
        }

        public override EngineCursor CatalogList()
        {
            return List("TABLE_CAT", "4", Catalogs().Select(c => new object[] { c }));
        }

        public override EngineCursor SchemaList()
        {
            return List("TABLE_CAT,TABLE_SCHEM", "44", new object[0][]);
        }

        public override bool SetCurrentCatalog(string catalog)
        {
            if (!Catalogs().Contains(catalog, StringComparer.OrdinalIgnoreCase))
            {
                return Fail("Unknown catalog: " + catalog);
            }
            mCatalog = catalog;
            return true;
        }

        public override string CurrentCatalog { get { return mCatalog; } }

        public override EngineCursor TableList(string typeFilter, string catalog, string schema, string table)
        {
            List<object[]> rows = new List<object[]>();
            foreach (string cat in Catalogs().Where(c => Like(catalog, c)))
            {
                foreach (object[] r in Query("SELECT name, upper(type) FROM " + Quote(cat) + ".sqlite_master WHERE type IN ('table','view') AND name NOT LIKE 'sqlite_%' ORDER BY name"))
                {
                    if (Like(table, (string)r[0]) && (string.IsNullOrEmpty(typeFilter) || typeFilter.ToUpperInvariant().Contains((string)r[1])))
                    {
                        rows.Add(new object[] { cat, null, r[0], r[1] });
                    }
                }
            }

            return List("TABLE_CAT,TABLE_SCHEM,TABLE_NAME,TABLE_TYPE", "4444", rows);
        }

        /// <summary>
        /// The table's columns: name, declared type, not-null flag, default, primary key position.
        /// </summary>
        public List<object[]> Columns(string table, string catalog)
        {
            return Query("SELECT name, type, \"notnull\", dflt_value, pk FROM pragma_table_info(?, ?)", table, Catalog(catalog));
        }

        public static int SqlTypeOf(string declared)
        {
            switch (EngineCursor.TypeOfDeclared(declared))
            {
                case 1: return -7;
                case 2: return 4;
                case 3: return declared.ToUpperInvariant().Contains("DEC") || declared.ToUpperInvariant().Contains("NUM") ? 3 : 8;
                case 5: return 93;
                default: return 12;
            }
        }

        public static int[] SizeOf(string declared)
        {
            Match m = Regex.Match(declared ?? string.Empty, @"\(\s*(\d+)\s*(?:,\s*(\d+)\s*)?\)");
            return new[] { m.Success ? int.Parse(m.Groups[1].Value) : 0, m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 0 };
        }

        public override EngineCursor TableInfo(string table, string schema, string catalog)
        {
            int ordinal = 0;
            List<object[]> rows = Columns(table, catalog).Select(c =>
            {
                string declared = (string)c[1];
                int[] size = SizeOf(declared);
                int sqlType = SqlTypeOf(declared);
                bool nullable = (long)c[2] == 0;
                return new object[] { Catalog(catalog), null, table, c[0], (long)sqlType, declared, (long)size[0], (long)size[0], (long)size[1], 10L,
                    nullable ? 1L : 0L, null, c[3], (long)sqlType, null, (long)size[0], (long)++ordinal, nullable ? "YES" : "NO" };
            }).ToList();

            return List("TABLE_CAT,TABLE_SCHEM,TABLE_NAME,COLUMN_NAME,DATA_TYPE,TYPE_NAME,COLUMN_SIZE,BUFFER_LENGTH,DECIMAL_DIGITS,NUM_PREC_RADIX,NULLABLE,REMARKS,COLUMN_DEF,SQL_DATA_TYPE,SQL_DATETIME_SUB,CHAR_OCTET_LENGTH,ORDINAL_POSITION,IS_NULLABLE",
                "444424222222442222", rows);
        }

        public override EngineCursor FieldTypes()
        {
            object[][] rows =
            {
                new object[] { "INTEGER", 4L, 19L, null, null, null, 1L, 0L, 3L, 0L, 0L, 0L, "INTEGER", 0L, 0L, 4L, null, 10L, null },
                new object[] { "REAL", 8L, 15L, null, null, null, 1L, 0L, 3L, 0L, 0L, 0L, "REAL", null, null, 8L, null, 2L, null },
                new object[] { "DECIMAL", 3L, 38L, null, null, "precision,scale", 1L, 0L, 3L, 0L, 0L, 0L, "DECIMAL", 0L, 38L, 3L, null, 10L, null },
                new object[] { "VARCHAR", 12L, 1000000000L, "'", "'", "max length", 1L, 1L, 3L, null, 0L, 0L, "VARCHAR", null, null, 12L, null, null, null },
                new object[] { "BOOLEAN", -7L, 1L, null, null, null, 1L, 0L, 2L, null, 0L, 0L, "BOOLEAN", null, null, -7L, null, null, null },
                new object[] { "TIMESTAMP", 93L, 26L, "'", "'", null, 1L, 0L, 3L, null, 0L, 0L, "TIMESTAMP", null, null, 9L, 3L, null, null },
            };
            return List("TYPE_NAME,DATA_TYPE,COLUMN_SIZE,LITERAL_PREFIX,LITERAL_SUFFIX,CREATE_PARAMS,NULLABLE,CASE_SENSITIVE,SEARCHABLE,UNSIGNED_ATTRIBUTE,FIXED_PREC_SCALE,AUTO_UNIQUE_VALUE,LOCAL_TYPE_NAME,MINIMUM_SCALE,MAXIMUM_SCALE,SQL_DATA_TYPE,SQL_DATETIME_SUB,NUM_PREC_RADIX,INTERVAL_PRECISION",
                "4224441222224222222", rows);
        }

        public override EngineCursor PrimaryKeys(string table, string schema, string catalog)
        {
            List<object[]> rows = Columns(table, catalog).Where(c => (long)c[4] > 0).OrderBy(c => (long)c[4])
                .Select(c => new object[] { Catalog(catalog), null, table, c[0], c[4], "PK_" + table }).ToList();
            return List("TABLE_CAT,TABLE_SCHEM,TABLE_NAME,COLUMN_NAME,KEY_SEQ,PK_NAME", "444424", rows);
        }

        /// <summary>
        /// With isPrimary the keys of other tables that point at table, otherwise the keys of table.
        /// </summary>
        public override EngineCursor ForeignKeys(string table, string schema, string catalog, bool isPrimary)
        {
            string cat = Catalog(catalog);
            List<object[]> rows = new List<object[]>();
            IEnumerable<string> tables = isPrimary
                ? Query("SELECT name FROM " + Quote(cat) + ".sqlite_master WHERE type = 'table'").Select(r => (string)r[0])
                : new[] { table };
            foreach (string fkTable in tables)
            {
                foreach (object[] k in Query("SELECT id, seq, \"table\", \"from\", \"to\", on_update, on_delete FROM pragma_foreign_key_list(?, ?)", fkTable, cat))
                {
                    if (!isPrimary || string.Equals((string)k[2], table, StringComparison.OrdinalIgnoreCase))
                    {
                        rows.Add(new object[] { cat, null, k[2], k[4] ?? k[3], cat, null, fkTable, k[3], (long)k[1] + 1,
                            Rule((string)k[5]), Rule((string)k[6]), "FK_" + fkTable + "_" + k[0], "PK_" + k[2], 7L });
                    }
                }
            }

            return List("PKTABLE_CAT,PKTABLE_SCHEM,PKTABLE_NAME,PKCOLUMN_NAME,FKTABLE_CAT,FKTABLE_SCHEM,FKTABLE_NAME,FKCOLUMN_NAME,KEY_SEQ,UPDATE_RULE,DELETE_RULE,FK_NAME,PK_NAME,DEFERRABILITY",
                "44444444222442", rows);
        }

        private static long Rule(string rule)
        {
            switch (rule.ToUpperInvariant())
            {
                case "CASCADE": return 0;
                case "RESTRICT": return 1;
                case "SET NULL": return 2;
                case "SET DEFAULT": return 4;
                default: return 3;
            }
        }

        /// <summary>
        /// BestRowID gives the primary key columns, or the rowid when there are none; RowVerify
        /// gives nothing, since SQLite updates no column by itself.
        /// </summary>
        public override EngineCursor SpecialColumns(int idType, string table, string schema)
        {
            List<object[]> rows = new List<object[]>();
            if (idType == 1)
            {
                List<object[]> keys = Columns(table, null).Where(c => (long)c[4] > 0).ToList();
                rows = keys.Select(c => new object[] { 2L, c[0], (long)SqlTypeOf((string)c[1]), c[1], (long)SizeOf((string)c[1])[0], (long)SizeOf((string)c[1])[0], 0L, 1L }).ToList();
                if (rows.Count == 0)
                {
                    rows.Add(new object[] { 2L, "rowid", 4L, "INTEGER", 19L, 8L, 0L, 2L });
                }
            }

            return List("SCOPE,COLUMN_NAME,DATA_TYPE,TYPE_NAME,COLUMN_SIZE,BUFFER_LENGTH,DECIMAL_DIGITS,PSEUDO_COLUMN", "24242222", rows);
        }

        public override EngineCursor Statistics(bool unique, string table, string schema, string catalog)
        {
            string cat = Catalog(catalog);
            List<object[]> rows = new List<object[]>();
            foreach (object[] index in Query("SELECT name, \"unique\" FROM pragma_index_list(?, ?) ORDER BY name", table, cat))
            {
                if (unique && (long)index[1] == 0)
                {
                    continue;
                }
                foreach (object[] col in Query("SELECT seqno, name FROM pragma_index_info(?, ?) ORDER BY seqno", index[0], cat))
                {
                    rows.Add(new object[] { cat, null, table, (long)index[1] == 0 ? 1L : 0L, null, index[0], 3L, (long)col[0] + 1, col[1], "A", null, null, null });
                }
            }

            return List("TABLE_CAT,TABLE_SCHEM,TABLE_NAME,NON_UNIQUE,INDEX_QUALIFIER,INDEX_NAME,TYPE,ORDINAL_POSITION,COLUMN_NAME,ASC_OR_DESC,CARDINALITY,PAGES,FILTER_CONDITION",
                "4442442244224", rows);
        }

        /// <summary>
        /// SQLite has no stored procedures, so both lists are empty.
        /// </summary>
        public override EngineCursor ProcedureList(string filter, string schema)
        {
            return List("PROCEDURE_CAT,PROCEDURE_SCHEM,PROCEDURE_NAME,NUM_INPUT_PARAMS,NUM_OUTPUT_PARAMS,NUM_RESULT_SETS,REMARKS,PROCEDURE_TYPE", "44422242", new object[0][]);
        }

        public override EngineCursor ProcedureInfo(string procedure, string schema)
        {
            return List("PROCEDURE_CAT,PROCEDURE_SCHEM,PROCEDURE_NAME,COLUMN_NAME,COLUMN_TYPE,DATA_TYPE,TYPE_NAME,COLUMN_SIZE", "44442242", new object[0][]);
        }

        /// <summary>
        /// The columns a SELECT would give, as name and declared type pairs.
        /// </summary>
        public override string[] ColumnSpec(string sql)
        {
            try
            {
                using (SqliteCommand cmd = Command(sql, null))
                using (SqliteDataReader reader = cmd.ExecuteReader(System.Data.CommandBehavior.SchemaOnly))
                {
                    return Enumerable.Range(0, reader.FieldCount).SelectMany(i => new[] { reader.GetName(i), reader.GetDataTypeName(i) }).ToArray();
                }
            }
            catch (Exception e)
            {
                Error = e.Message;
                return null;
            }
        }

        public override object DriverInfo(int infoType)
        {
            switch (infoType)
            {
                case 1: return true;
                case 3: return 0;
                case 4: case 5: return 0;
                case 6: return 1000000000;
                case 8: return true;
                default: return base.DriverInfo(infoType);
            }
        }

        public override void Dispose()
        {
            mTransaction?.Dispose();
            mConnection.Dispose();
        }
    }
}
