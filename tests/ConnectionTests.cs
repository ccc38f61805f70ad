/*
 * Runs the connection layer end to end against real SQLite files. Each test builds a fresh
 * database through DataSourceTests.NewDatabase, connects to it, and checks what cursors,
 * statements, transactions, metadata cursors, table definitions, statement generators and bulk
 * loaders give back. Open, Column and Count are the shared helpers. Each test works only on the
 * files it creates, so the tests don't depend on one another's order.
 */
using System;
using System.Collections.Generic;
using FendeVel.Unity.DataAccess;
using Xunit;

namespace FendeVel.Tests
{
    public class ConnectionTests
    {
        /// <summary>
        /// Makes a new database seeded with sql (null leaves it empty) and returns a live
        /// connection to it. The UID and PWD pairs carry through to GetConnectString, which
        /// Metadata relies on when it looks for "PWD=p;".
        /// </summary>
        private static IDFConnection Open(string sql)
        {
            string file = DataSourceTests.NewDatabase(sql);
            return IxroRel.GetDataSource(DataSourceTypes.SQLITE).Connect("FILE=" + file + ";UID=u;PWD=p");
        }

        /// <summary>
        /// Reads the cursor to its end, collecting one column as strings. The loop stops on
        /// anything but Success, so the cursor is left at EOF (or at a failed row) and can't be
        /// read a second time.
        /// </summary>
        private static List<string> Column(IDFDacCursor cursor, int column)
        {
            var values = new List<string>();
            while (cursor.Next() == CursorNextTypes.Success)
            {
                values.Add(cursor.GetStringValue(column));
            }
            return values;
        }

        /// <summary>
        /// Next is not checked because count(*) always yields exactly one row. The using block
        /// disposes the cursor, so repeated counts don't leave cursors open on the connection.
        /// </summary>
        private static int Count(IDFConnection conn, string table)
        {
            using (var c = (DFDacCursor)conn.Select("SELECT count(*) FROM " + table))
            {
                c.Next();
                return c.GetIntegerValue(0);
            }
        }

        [Fact]
        public void SelectGivesACursorOfTypedValues()
        {
            // Row 2 has NULL in name, price and at but a real 0 in ok, so it tests NULL handling
            // apart from a false boolean.
            IDFConnection conn = Open("CREATE TABLE t (id INTEGER, name VARCHAR(10), price DECIMAL(10,2), ok BOOLEAN, at TIMESTAMP);" +
                "INSERT INTO t VALUES (1, 'one', 12.50, 1, '2024-05-06 07:08:09'), (2, NULL, NULL, 0, NULL)");
            IDFDacCursor c = conn.Select("SELECT * FROM t ORDER BY id");
            Assert.Equal(5, c.GetColumnCount());
            Assert.Equal("price", c.GetName(2));
            // Declared SQL types map onto DFDataTypes: INTEGER to Integer, VARCHAR to String,
            // DECIMAL to Real, BOOLEAN to Boolean and TIMESTAMP to Date.
            Assert.Equal(DFDataTypes.Integer, c.GetDFDataType(0));
            Assert.Equal(DFDataTypes.String, c.GetDFDataType(1));
            Assert.Equal(DFDataTypes.Real, c.GetDFDataType(2));
            Assert.Equal(DFDataTypes.Boolean, c.GetDFDataType(3));
            Assert.Equal(DFDataTypes.Date, c.GetDFDataType(4));
            // Integer columns report long as their CLR type, yet the same cell also reads as an
            // int through GetIntegerValue.
            Assert.Equal(typeof(long), c.GetType(0));

            Assert.Equal(CursorNextTypes.Success, c.Next());
            Assert.Equal(1, c.GetIntegerValue(0));
            Assert.Equal(1L, c.GetInt64Value(0));
            Assert.Equal("one", c.GetValue(1));
            Assert.Equal(12.5, c.GetDoubleValue(2));
            Assert.True(c.GetBooleanValue(3));
            // The TIMESTAMP text is parsed into a DateTime both by the typed getter and by the
            // untyped GetValue.
            Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), c.GetDateTimeValue(4));
            Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), c.GetValue(4));
            // The stored 12.50 comes back as the string "12.5", is truncated to 12 by Int64Value,
            // and is 12.5 as a double.
            DFRealNum price = c.GetRealNumValue(2);
            Assert.Equal("12.5", price.StringValue);
            Assert.Equal(12L, price.Int64Value);
            Assert.Equal(12.5, price.DoubleValue);
            // Reading the integer id column as a real gives 1, which orders below 12.5. After
            // DoubleValue is set to 12.5 the two are equal, so Equals compares numeric value.
            DFRealNum other = c.GetRealNumValue(0);
            Assert.True(other.CompareTo(price) < 0);
            other.DoubleValue = 12.5;
            Assert.True(other.Equals(price));
            // Equals answers false for null and for a string with the same text. CompareTo with
            // anything that isn't a DFRealNum throws instead of returning an order.
            Assert.False(price.Equals(null));
            Assert.False(price.Equals("12.5"));
            Assert.Throws<ArgumentException>(() => price.CompareTo("12.5"));

            Assert.Equal(CursorNextTypes.Success, c.Next());
            // A NULL cell is null through GetValue but an empty string through GetStringValue, so
            // only IsNull tells NULL apart from empty text.
            Assert.True(c.IsNull(1));
            Assert.Null(c.GetValue(1));
            Assert.Equal(string.Empty, c.GetStringValue(1));
            Assert.False(c.IsNull(3));
            Assert.False(c.GetBooleanValue(3));
            // Running past the last row gives EOF, not Failure.
            Assert.Equal(CursorNextTypes.EOF, c.Next());
        }

        [Fact]
        public void CursorTellsEofFromFailure()
        {
            IDFConnection conn = Open(null);
            // Row one yields 1. On row two, abs of the smallest 64-bit integer overflows, so the
            // error comes out of Next as Failure rather than out of Select, and the message sits
            // on the cursor.
            IDFDacCursor failing = conn.Select("SELECT CASE WHEN x = 2 THEN abs(-9223372036854775808) ELSE x END FROM (SELECT 1 AS x UNION ALL SELECT 2)");
            Assert.Equal(CursorNextTypes.Success, failing.Next());
            Assert.Equal(CursorNextTypes.Failure, failing.Next());
            Assert.Contains("overflow", failing.GetErrorMessage());

            // A query that can't be prepared makes Select return null and leaves the message on
            // the connection instead.
            Assert.Null(conn.Select("SELECT * FROM missing"));
            Assert.Contains("missing", conn.GetErrorMessage());
            // A query with no rows still gives a cursor, and its first Next is EOF.
            Assert.Equal(CursorNextTypes.EOF, conn.Select("SELECT 1 WHERE 0").Next());
        }

        [Fact]
        public void StatementsParametersAndTransactions()
        {
            IDFConnection conn = Open("CREATE TABLE t (id INTEGER, name TEXT)");
            int rows;
            // The out parameter gets the affected-row count, 2 for a two-row VALUES list. A
            // failing statement returns false instead of throwing.
            Assert.True(conn.Execute("INSERT INTO t VALUES (1, 'a'), (2, 'b')", out rows));
            Assert.Equal(2, rows);
            Assert.False(conn.Execute("INSERT INTO nowhere VALUES (1)"));

            // Parameters are numbered from 1, so parameter 3 is rejected for two placeholders. The
            // optional third argument of SetParameterInfo is a length, and GetParameterInfo gives
            // back type and length exactly as set.
            IDFDacStatement insert = conn.Prepare("INSERT INTO t VALUES (?, ?)");
            Assert.True(insert.SetParameterInfo(1, DFDataTypes.Integer));
            Assert.True(insert.SetParameterInfo(2, DFDataTypes.String, 20));
            DFDataTypes type;
            int length;
            Assert.True(insert.GetParameterInfo(2, out type, out length));
            Assert.Equal((DFDataTypes.String, 20), (type, length));
            Assert.False(insert.SetParameter(3, "x"));
            insert.SetParameter(1, 3);
            // The apostrophe travels as a bound value, so it needs no quoting; the select below
            // reads "it's" back unchanged.
            insert.SetParameter(2, "it's");
            Assert.True(insert.Execute(out rows));
            Assert.Equal(1, rows);
            // The prepared statement is run again after only parameter 1 changes. The total of 7
            // below counts both runs.
            insert.SetParameter(1, 4);
            Assert.True(insert.Execute());

            IDFDacStatement select = conn.Prepare("SELECT name FROM t WHERE id = ?");
            select.SetParameter(1, 3);
            IDFDacCursor c = select.Select();
            Assert.Equal(new[] { "it's" }, Column(c, 0));
            // GetColSpec describes the result columns, one row per column with its name in column
            // 0.
            IDFDacCursor spec = conn.Prepare("SELECT id, name FROM t").GetColSpec();
            Assert.Equal(new[] { "id", "name" }, Column(spec, 0));

            // The row count is fixed at prepare time. SetParameterBulk takes a zero-based row and
            // a one-based parameter, so row 3 is out of range for 3 rows.
            IDFDacStatement bulk = conn.PrepareBulk("INSERT INTO t VALUES (?, ?)", 3);
            for (int row = 0; row < 3; row++)
            {
                Assert.True(bulk.SetParameterBulk(row, 1, 10 + row));
                Assert.True(bulk.SetParameterBulk(row, 2, "bulk"));
            }
            Assert.False(bulk.SetParameterBulk(3, 1, 0));
            // One Execute writes all three buffered rows, for 2 + 1 + 1 + 3 = 7 in total.
            Assert.True(bulk.Execute(out rows));
            Assert.Equal(3, rows);
            Assert.Equal(7, Count(conn, "t"));

            // Transactions don't nest: a second BeginTransaction while one is open returns false.
            Assert.True(conn.BeginTransaction());
            Assert.False(conn.BeginTransaction());
            conn.Execute("DELETE FROM t");
            // EndTransaction(false) rolls back, so the DELETE of every row is undone and the count
            // stays 7. The parameterless form commits, and with no transaction open it returns
            // false.
            Assert.True(conn.EndTransaction(false));
            Assert.Equal(7, Count(conn, "t"));
            Assert.True(conn.BeginTransaction());
            conn.Execute("DELETE FROM t WHERE id >= 10");
            Assert.True(conn.EndTransaction());
            Assert.False(conn.EndTransaction());
            // Of ids 1, 2, 3, 4, 10, 11 and 12, the three at or above 10 are deleted, leaving 4.
            Assert.Equal(4, Count(conn, "t"));
        }

        [Fact]
        public void CommitEveryCommitsOnlyFullBatches()
        {
            string file = DataSourceTests.NewDatabase("CREATE TABLE t (id INTEGER)");
            IDFConnection conn = IxroRel.GetDataSource(DataSourceTypes.SQLITE).Connect("FILE=" + file);
            // The second connection reads the same file and sees only committed rows.
            IDFConnection reader = IxroRel.GetDataSource(DataSourceTypes.SQLITE).Connect("FILE=" + file);
            // With a batch of 2, the first insert stays uncommitted (reader sees 0), the second
            // completes the batch and commits both, and the third waits again.
            Assert.True(conn.SetCommitEvery(2));
            conn.Execute("INSERT INTO t VALUES (1)");
            Assert.Equal(0, Count(reader, "t"));
            conn.Execute("INSERT INTO t VALUES (2)");
            conn.Execute("INSERT INTO t VALUES (3)");
            Assert.Equal(2, Count(reader, "t"));
            // Setting 0 commits the pending third insert, so the reader sees 3. Negative sizes are
            // refused.
            Assert.True(conn.SetCommitEvery(0));
            Assert.Equal(3, Count(reader, "t"));
            Assert.False(conn.SetCommitEvery(-1));
        }

        [Fact]
        public void Metadata()
        {
            IDFConnection conn = Open("CREATE TABLE parent (id INTEGER PRIMARY KEY, code VARCHAR(8) UNIQUE);" +
                "CREATE TABLE child (id INTEGER, parent_id INTEGER REFERENCES parent(id) ON DELETE CASCADE, PRIMARY KEY (id));" +
                "CREATE INDEX child_parent ON child (parent_id); CREATE VIEW v AS SELECT id FROM child");
            // SQLite exposes a single catalog named main. The schema list has two columns but no
            // rows, and only "main" is accepted as the current catalog.
            Assert.Equal(new[] { "main" }, Column(conn.GetCatalogList(), 0));
            IDFDacCursor schemas = conn.GetSchemaList();
            Assert.Equal(2, schemas.GetColumnCount());
            Assert.Equal(CursorNextTypes.EOF, schemas.Next());
            Assert.Equal("main", conn.GetCurrentCatalog());
            Assert.False(conn.SetCurrentCatalog("other"));
            Assert.True(conn.SetCurrentCatalog("main"));

            // Table lists are ordered by name and include views. GetTableListEx filters by type
            // and by a pattern where % matches any run of characters, so "pa%" keeps only parent.
            Assert.Equal(new[] { "child", "parent", "v" }, Column(conn.GetTableList(null, null, null), DFDacConstants.ListColName));
            Assert.Equal(new[] { "v" }, Column(conn.GetTableListEx("VIEW", "main", null, "%"), DFDacConstants.ListColName));
            Assert.Equal(new[] { "parent" }, Column(conn.GetTableListEx(null, null, null, "pa%"), DFDacConstants.ListColName));

            IDFDacCursor info = conn.GetTableInfo("parent", null, null);
            // GetTableInfo gives one 18-column row per table column, in declared order. The second
            // row is code: its full declared type text, size 8, data type code 12 and ordinal 2,
            // so positions count from 1.
            Assert.Equal(18, info.GetColumnCount());
            Assert.Equal(CursorNextTypes.Success, info.Next());
            Assert.Equal("id", info.GetStringValue(DFDacConstants.TableColColumnName));
            Assert.Equal(CursorNextTypes.Success, info.Next());
            Assert.Equal("VARCHAR(8)", info.GetStringValue(DFDacConstants.TableColTypeName));
            Assert.Equal(8, info.GetIntegerValue(DFDacConstants.TableColColumnSize));
            Assert.Equal(12, info.GetIntegerValue(DFDacConstants.TableColDataType));
            Assert.Equal(2, info.GetIntegerValue(DFDacConstants.TableColOrdinalPosition));

            Assert.Contains("VARCHAR", Column(conn.GetFieldTypes(), DFDacConstants.FieldColTypeName));
            // child's table-level PRIMARY KEY clause yields id. Passing true to GetForeignKeys
            // turns the lookup around, listing keys in other tables that refer to parent.
            Assert.Equal(new[] { "id" }, Column(conn.GetPrimaryKeys("child", null, null), DFDacConstants.PrimKeyColColumnName));
            Assert.Equal(new[] { "parent_id" }, Column(conn.GetForeignKeys("child", null, null), DFDacConstants.ForKeyColFKColumnName));
            IDFDacCursor referring = conn.GetForeignKeys("parent", null, null, true);
            Assert.Equal(CursorNextTypes.Success, referring.Next());
            Assert.Equal("child", referring.GetStringValue(DFDacConstants.ForKeyColFKTableName));
            Assert.Equal(0, referring.GetIntegerValue(DFDacConstants.ForKeyColDeleteRule));
            // BestRowID resolves to the primary key column, while RowVerify gives no rows for this
            // table.
            Assert.Equal(new[] { "id" }, Column(conn.GetSpecialColumns(SpecialColumnIDTypes.BestRowID, "child", null), DFDacConstants.SpecColColColumnName));
            Assert.Empty(Column(conn.GetSpecialColumns(SpecialColumnIDTypes.RowVerify, "child", null), 0));
            // All indexes of child is just the explicit child_parent, and none of them is unique.
            // parent has exactly one unique index: the one its UNIQUE code column gets, because an
            // INTEGER PRIMARY KEY in SQLite is the rowid itself.
            Assert.Equal(new[] { "child_parent" }, Column(conn.GetStatistics(StatisticsIndexTypes.All, StatisticsSearchTypes.Quick, "child", null, null), DFDacConstants.StatsColIndexName));
            Assert.Empty(Column(conn.GetStatistics(StatisticsIndexTypes.Unique, StatisticsSearchTypes.Ensure, "child", null, null), 0));
            Assert.Single(Column(conn.GetStatistics(StatisticsIndexTypes.Unique, StatisticsSearchTypes.Ensure, "parent", null, null), 0));
            // Procedure queries still return cursors of the fixed 8-column shape, and a lookup
            // gives EOF rather than null.
            Assert.Equal(8, conn.GetProcedureList(null, null).GetColumnCount());
            Assert.Equal(CursorNextTypes.EOF, conn.GetProcedureInfo("p", null).Next());

            Assert.Equal("\"", conn.GetQuoteChar());
            Assert.Equal(DatabaseEngineTypes.Unknown, conn.GetDBMSType());
            Assert.Equal("SQLITE", conn.GetDriverName());
            // Every DriverInfoTypes value must be answerable; the enum name is the failure
            // message, so the failing kind is shown.
            foreach (DriverInfoTypes infoType in Enum.GetValues(typeof(DriverInfoTypes)))
            {
                object value;
                Assert.True(conn.GetDriverInfo(infoType, out value), infoType.ToString());
            }
            // The live connect string keeps the password, while the storable form has no PWD at
            // all.
            Assert.Contains("PWD=p;", conn.GetConnectString());
            Assert.DoesNotContain("PWD", conn.GetStorableConnectString());
            Assert.True(conn.IsConnected);
            ((IDisposable)conn).Dispose();
            // After Dispose the connection reports not connected, and further calls throw rather
            // than return a failure value.
            Assert.False(conn.IsConnected);
            Assert.Throws<IxroRelException>(() => conn.GetDriverName());
        }

        [Fact]
        public void TableDefinitionsGenerateRunnableDdl()
        {
            IDFConnection conn = Open("CREATE TABLE t (id INTEGER, name VARCHAR(20), price DECIMAL(10,2)); CREATE INDEX t_name ON t (name)");
            // The table is read back as field definitions. VARCHAR(20) becomes String of length
            // 20, marked Indexed because of t_name, and DECIMAL(10,2) becomes Real with length 10
            // and 2 decimals.
            IDFTableDef def = conn.GetTableDef("t", null, null);
            Assert.Equal(3, def.GetFieldCount());
            IDFDacFieldDef name = def.GetFieldDef(1);
            Assert.Equal(("name", DFDataTypes.String, 20, true), (name.Name, name.Type, name.Length, name.Indexed));
            Assert.Equal((DFDataTypes.Real, 10, 2), (def.GetFieldDef(2).Type, def.GetFieldDef(2).Length, def.GetFieldDef(2).Decimals));
            Assert.Equal("\"name\" VARCHAR(20)", def.GenerateFieldDefText(1));

            def.SetTableName("copy");
            Assert.Equal("copy", def.GetTableName());
            // Passing an existing field appends a new field at the end, so renaming it to id2
            // leaves field 0 as "id".
            def.AddFieldDef(def.GetFieldDef(0)).Name = "id2";
            // A string definition is copied verbatim as the column type text, while a DFDataTypes
            // one is rendered, Boolean as BOOLEAN.
            def.AddFieldDef("note", "TEXT NOT NULL DEFAULT ''");
            def.AddFieldDef("flag", DFDataTypes.Boolean);
            // Removing index 2 drops price: 3 + 3 - 1 = 5 fields, in the order id, name, id2,
            // note, flag.
            def.RemoveFieldDef(2);
            Assert.Equal(5, def.GetFieldCount());
            string create = def.GenerateCreateTable();
            Assert.Equal("CREATE TABLE \"copy\" (\"id\" INTEGER, \"name\" VARCHAR(20), \"id2\" INTEGER, \"note\" TEXT NOT NULL DEFAULT '', \"flag\" BOOLEAN)", create);
            Assert.True(conn.Execute(create), conn.GetErrorMessage());
            // The index on name carries over to the renamed definition. With an explicit name,
            // create and drop use that name; without one, the generated create and drop still
            // match each other.
            Assert.Equal(1, def.GetNumIndicesToGenerate());
            Assert.True(conn.Execute(def.GenerateCreateIndex(0, "copy_by_name")));
            Assert.True(conn.Execute(def.GenerateDropIndex(0, "copy_by_name")));
            Assert.True(conn.Execute(def.GenerateCreateIndex(0)));
            Assert.True(conn.Execute(def.GenerateDropIndex(0)));

            IDFDacFieldDef added = def.AddFieldDef("extra", DFDataTypes.Date, 0);
            // The add and drop counts cover only fields marked ForAdd or ForDrop: extra and more
            // give 2, note (field 3) gives 1.
            added.State = FieldDefStates.ForAdd;
            IDFDacFieldDef more = def.AddFieldDef();
            more.Name = "more";
            more.UseODBCDef = true;
            more.ODBCDef = "REAL";
            more.State = FieldDefStates.ForAdd;
            def.GetFieldDef(3).State = FieldDefStates.ForDrop;
            Assert.Equal((2, 1), (def.GetNumColumnsToAdd(), def.GetNumColumnsToDrop()));
            // Add indexes count among ForAdd fields only. Index 1 is more, written with its raw
            // REAL text because UseODBCDef is set; index 2 is past the end, so the result is null
            // with a message.
            Assert.Equal("ALTER TABLE \"copy\" ADD COLUMN \"more\" REAL", def.GenerateAddColumn(1));
            Assert.Null(def.GenerateAddColumn(2));
            Assert.NotEmpty(def.GetErrorMessage());
            // Both batches run, leaving 5 + 2 - 1 = 6 columns in the real table. The definition
            // still holds its ForDrop mark afterwards, so GenerateDropColumn(0) still names note.
            Assert.True(conn.Execute(def.GenerateAddColumns()), conn.GetErrorMessage());
            Assert.True(conn.Execute(def.GenerateDropColumns()), conn.GetErrorMessage());
            Assert.Equal("ALTER TABLE \"copy\" DROP COLUMN \"note\"", def.GenerateDropColumn(0));
            Assert.Equal(6, conn.GetTableDef("copy", null, null).GetFieldCount());

            // With a schema set, generated names are qualified. Once the table is dropped,
            // GetTableDef returns null.
            def.SetSchemaName("main");
            Assert.Equal("main", def.GetSchemaName());
            Assert.Equal("DROP TABLE \"main\".\"copy\"", def.GenerateDropTable());
            Assert.True(conn.Execute(def.GenerateDropTable()));
            Assert.Null(conn.GetTableDef("copy", null, null));
        }

        [Fact]
        public void StatementGenerationBindsValuesAsParameters()
        {
            IDFConnection conn = Open("CREATE TABLE t (id INTEGER, name TEXT)");
            IDFDacStmtGen insert = conn.GetStmtGen(StatementTypes.Insert, "t", null);
            insert.AddFieldParameter("id", DFDataTypes.Integer);
            insert.AddFieldParameter("name");
            // Fields become quoted columns with one placeholder each, in the order added;
            // PrepareBulk(2, ...) buffers two rows.
            Assert.True(insert.PrepareBulk(2, true));
            Assert.Equal("INSERT INTO \"t\" (\"id\", \"name\") VALUES (?, ?)", insert.GetSQL());
            for (int row = 0; row < 2; row++)
            {
                // SetCurrentBulkRow picks which buffered row the following one-based
                // SetFieldParameter calls fill.
                insert.SetCurrentBulkRow(row);
                insert.SetFieldParameter(1, row + 1);
                insert.SetFieldParameter(2, "x'" + row);
            }
            int rows;
            Assert.True(insert.Execute(out rows));
            Assert.Equal(2, rows);
            // Preparing against a table that doesn't exist still succeeds. The error appears only
            // at Execute, and its message names the table.
            IDFDacStmtGen missing = conn.GetStmtGen(StatementTypes.Insert, "nothere", null);
            missing.AddFieldParameter("id");
            Assert.True(missing.Prepare(false));
            Assert.False(missing.Execute(out rows));
            Assert.Contains("nothere", missing.GetErrorMessage());

            IDFDacStmtGen update = conn.GetStmtGen(StatementTypes.Update, "t", "main");
            update.AddFieldParameter("name", DFDataTypes.String, 10);
            update.AddFilterParameter("id", DFDataTypes.Integer);
            Assert.True(update.Prepare(false));
            // Field and filter parameters are numbered separately, each from 1. Filter 1 is
            // therefore the second ? in the SQL, and filter 2 doesn't exist.
            Assert.Equal("UPDATE \"main\".\"t\" SET \"name\" = ? WHERE \"id\" = ?", update.GetSQL());
            update.SetFieldParameter(1, "new");
            update.SetFilterParameter(1, 2);
            Assert.False(update.SetFilterParameter(2, 0));
            Assert.True(update.Execute(out rows));
            Assert.Equal(1, rows);

            IDFDacStmtGen select = conn.GetStmtGen(StatementTypes.Select, "t", null);
            select.AddFieldParameter("name");
            select.AddFilterParameter("id");
            select.Prepare(true);
            select.SetFilterParameter(1, 2);
            Assert.Equal(new[] { "new" }, Column(select.Select(), 0));
            // The underlying statement numbers parameters across the whole SQL. Here the only ? is
            // the id filter, so 1 selects the row with id 1, whose name is "x'0".
            IDFDacStatement stmt = select.GetStatement();
            stmt.SetParameter(1, 1);
            Assert.Equal(new[] { "x'0" }, Column(stmt.Select(), 0));

            IDFDacStmtGen delete = conn.GetStmtGen(StatementTypes.Delete, "t", null);
            delete.AddFilterParameter("id", DFDataTypes.Integer, 0);
            // Setting a filter before Prepare fails with a message. After Prepare the same call
            // works, deleting id 1 and leaving only id 2.
            Assert.False(delete.SetFilterParameter(1, 1));
            Assert.NotEmpty(delete.GetErrorMessage());
            delete.Prepare(false);
            delete.SetFilterParameter(1, 1);
            Assert.True(delete.Execute(out rows));
            Assert.Equal(1, Count(conn, "t"));
        }

        [Fact]
        public void BulkLoadWritesWhenTheBufferFills()
        {
            IDFConnection conn = Open("CREATE TABLE t (id INTEGER, name TEXT)");
            // The buffer holds 2 rows, and columns are numbered from 0, so column 2 is rejected.
            IDFDacBulkLoad load = conn.BulkLoad("INSERT INTO t VALUES (?, ?)", 2);
            Assert.Equal(2, load.GetColumnCount());
            Assert.False(load.SetValue(2, "x"));
            int written;
            for (int i = 1; i <= 3; i++)
            {
                load.SetValue(0, i);
                load.SetValue(1, "row" + i);
                Assert.True(load.AddRow(out written));
                // Rows are written only when the buffer fills. Rows 1 and 3 report 0 written, row
                // 2 writes both buffered rows, and the table shows 0, 2, 2.
                Assert.Equal(i == 2 ? 2 : 0, written);
                Assert.Equal(i < 2 ? 0 : 2, Count(conn, "t"));
            }
            // Flush writes the leftover third row.
            Assert.True(load.Flush(out written));
            Assert.Equal(1, written);
            Assert.Equal(3, Count(conn, "t"));

            IDFDacBulkLoad bad = conn.BulkLoad("INSERT INTO missing VALUES (?)", 5);
            bad.SetValue(0, 1);
            // With one of five slots used, AddRow doesn't reach the database, so the bad table
            // shows up only at Flush.
            Assert.True(bad.AddRow());
            Assert.False(bad.Flush());
            Assert.Contains("missing", bad.GetErrorMessage());
        }
    }
}
