// Stand-in for the native data access engine (DACAPI) that the FendeVel.Unity.DataAccess wrappers
// call. Its objects live in unmanaged memory as the real engine's do; each one holds a GCHandle to
// the managed object in DacEngine/ that does the work.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using DacEngine;

public static unsafe class DACAPI
{
    /// <summary>
    /// Zeroed unmanaged memory of size bytes.
    /// </summary>
    public static void* nativeNew(int size)
    {
        void* p = (void*)Marshal.AllocHGlobal(size);
        new Span<byte>(p, size).Clear();
        return p;
    }

    public static void nativeDelete(void* p)
    {
        if (p != null)
        {
            Marshal.FreeHGlobal((IntPtr)p);
        }
    }

    /// <summary>
    /// A new engine object of type T that holds target.
    /// </summary>
    internal static T* wrap<T>(object target) where T : unmanaged
    {
        if (target == null)
        {
            return null;
        }
        T* p = (T*)nativeNew(sizeof(T));
        *(IntPtr*)p = GCHandle.ToIntPtr(GCHandle.Alloc(target));
        return p;
    }

    internal static object target(IntPtr handle)
    {
        return GCHandle.FromIntPtr(handle).Target;
    }

    internal static void release(void* p)
    {
        if (p != null)
        {
            (target(*(IntPtr*)p) as IDisposable)?.Dispose();
            GCHandle.FromIntPtr(*(IntPtr*)p).Free();
            nativeDelete(p);
        }
    }

    public static DacDataSource* dacCreateDataSource(int srcType)
    {
        return (srcType < 0 || srcType > 3) ? null : wrap<DacDataSource>(new DataSourceEngine(srcType));
    }

    public static void clearCredentials()
    {
        DataSourceEngine.ClearCredentials();
    }

    public static int dacGetTypeFromSQLType(int sqlType)
    {
        return EngineCursor.TypeOfSqlType(sqlType, -1, -1);
    }

    public static int dacGetTypeFromSQLType2(int sqlType, int decDigits)
    {
        return EngineCursor.TypeOfSqlType(sqlType, -1, decDigits);
    }

    public static int dacGetTypeFromSQLType3(int sqlType, int length, int decDigits)
    {
        return EngineCursor.TypeOfSqlType(sqlType, length, decDigits);
    }

    /// <summary>
    /// A UTF-16 copy of str; free it with reset.
    /// </summary>
    public static DfUtf8ToUC* get(DfbString* str)
    {
        string value = str->ToString();
        DfUtf8ToUC* uc = (DfUtf8ToUC*)nativeNew(sizeof(DfUtf8ToUC));
        uc->buffer = (char*)nativeNew((value.Length + 1) * sizeof(char));
        value.AsSpan().CopyTo(new Span<char>(uc->buffer, value.Length));
        return uc;
    }

    public static void* getUC(DfUtf8ToUC* uc)
    {
        return uc->buffer;
    }

    public static void reset(DfUtf8ToUC* uc)
    {
        nativeDelete(uc->buffer);
        nativeDelete(uc);
    }
}

/// <summary>
/// A UTF-8 string in unmanaged memory.
/// </summary>
public unsafe struct DfbString
{
    public byte* data;
    public int length;

    public void set(string value)
    {
        DACAPI.nativeDelete(data);
        byte[] bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
        data = (byte*)DACAPI.nativeNew(bytes.Length + 1);
        bytes.CopyTo(new Span<byte>(data, bytes.Length));
        length = bytes.Length;
    }

    public void clear()
    {
        DACAPI.nativeDelete(data);
        data = null;
        length = 0;
    }

    public override string ToString()
    {
        return data == null ? string.Empty : Encoding.UTF8.GetString(data, length);
    }
}

public unsafe struct DfUtf8ToUC
{
    public char* buffer;
}

/// <summary>
/// An exact real number.
/// </summary>
public unsafe struct DfbReal
{
    public decimal value;

    public long getInt64Value() { return (long)decimal.Truncate(value); }
    public double getDoubleValue() { return (double)value; }
    public void setValue(long v) { value = v; }
    public void setValue(double v) { value = (decimal)v; }
    public void setValue(string v) { value = decimal.Parse(v, System.Globalization.CultureInfo.InvariantCulture); }
    public string getStringValue() { return value.ToString(System.Globalization.CultureInfo.InvariantCulture); }

    public static int compare(DfbReal* a, DfbReal* b)
    {
        return decimal.Compare(a->value, b->value);
    }
}

/// <summary>
/// The connection cache singleton; shutdown empties the process-wide connection cache.
/// </summary>
public unsafe struct ConnCacheSingleton
{
    public int refCount;
    public int state;
    public int flags;

    public ConnCacheSingleton* initialize()
    {
        refCount = 1;
        fixed (ConnCacheSingleton* self = &this)
        {
            return self;
        }
    }
}

public unsafe struct DfbAutoSingleton
{
    public int refCount;
    public int state;
    public int flags;

    public bool shutdown()
    {
        DataSourceEngine.ClearCache();
        state = 1;
        return true;
    }
}

/// <summary>
/// One column of a table definition; DACAPI.nativeNew(96) holds it.
/// </summary>
public unsafe struct DacFieldDef
{
    public DfbString name;
    public DfbString override_def;
    public DfbString ODBCDef;
    public int state;
    public int type;
    public int length;
    public int decimals;
    public int ODBCTypeId;
    public int sourceDBType;
    public bool indexed;
    public bool useODBCDef;

    public DacFieldDef* initialize()
    {
        fixed (DacFieldDef* self = &this)
        {
            return self;
        }
    }

    /// <summary>
    /// Frees the strings, and with delete set the field definition itself.
    /// </summary>
    public void cleanup(int delete)
    {
        name.clear();
        override_def.clear();
        ODBCDef.clear();
        if (delete == 1)
        {
            fixed (DacFieldDef* self = &this)
            {
                DACAPI.nativeDelete(self);
            }
        }
    }

    /// <summary>
    /// The column's SQL definition, as "name" VARCHAR(20).
    /// </summary>
    public string definition()
    {
        string spec;
        if (override_def.length > 0)
        {
            spec = override_def.ToString();
        }
        else if (useODBCDef && ODBCDef.length > 0)
        {
            spec = ODBCDef.ToString();
        }
        else
        {
            switch (type)
            {
                case 1: spec = "BOOLEAN"; break;
                case 2: spec = "INTEGER"; break;
                case 3: spec = decimals > 0 ? string.Format("DECIMAL({0},{1})", length > 0 ? length : 18, decimals) : "REAL"; break;
                case 5: spec = "TIMESTAMP"; break;
                default: spec = length > 0 ? string.Format("VARCHAR({0})", length) : "TEXT"; break;
            }
        }
        return SqliteDriver.Quote(name.ToString()) + " " + spec;
    }
}

public unsafe struct DacDataSource
{
    public IntPtr handle;

    private DataSourceEngine engine { get { return (DataSourceEngine)DACAPI.target(handle); } }

    public string getErrorMessage() { return engine.Error; }
    public DacCursor* getDataSourceList(int srcType, int flags) { return DACAPI.wrap<DacCursor>(engine.List(srcType)); }
    public string getConnectString(string dsnName, int connType) { return engine.ConnectStringOf(dsnName, connType); }

    public bool createRegisteredDSN(int connType, string dsnName, string dsnDesc, string connStr, string domain, string custom, string fileOverride)
    {
        return engine.CreateRegistered(connType, dsnName, dsnDesc, connStr, domain, custom, fileOverride);
    }

    public bool deleteRegisteredDSN(string dsnName) { return engine.DeleteRegistered(dsnName); }

    public bool getRegisteredDSNInfo(string dsnName, out int connType, out string description, out string connStr, out string domain, out string custom, string fileOverride)
    {
        RegisteredDsn dsn = engine.GetRegistered(dsnName, fileOverride);
        connType = dsn == null ? 0 : dsn.Type;
        description = dsn?.Description;
        connStr = dsn?.ConnectString;
        domain = dsn?.Domain;
        custom = dsn?.Custom;
        return dsn != null;
    }

    /// <summary>
    /// The elements of connStr by name, with SRCTYPE for the type it names and COUNT for how many
    /// elements it has.
    /// </summary>
    public Dictionary<string, string> analyzeConnectString(string connStr)
    {
        ConnectString cs = ConnectString.Parse(connStr);
        Dictionary<string, string> info = cs.Elements.GroupBy(e => e.Key.ToUpperInvariant()).ToDictionary(g => g.Key, g => ConnectString.Decrypt(g.Last().Value));
        info["SRCTYPE"] = engine.TypeOf(cs).ToString();
        info["COUNT"] = cs.Elements.Count.ToString();
        info["FILE"] = DataSourceEngine.FileOf(cs);
        return info;
    }

    public bool getSavedConnection(string dsnName, int connType, int target, out string connInfo)
    {
        connInfo = engine.GetSaved(dsnName, connType, target);
        return connInfo != null;
    }

    public bool resolveConnection(string connStr, out string connStrOut, out bool haveCreds, int flags)
    {
        return engine.Resolve(connStr, out connStrOut, out haveCreds, (flags & 2) != 0);
    }

    public string mergeConnectString(string connStr, string addStr) { return engine.Merge(connStr, addStr); }
    public bool saveConnection(string connStr, int target, int connType, string dsnName) { return engine.Save(connStr, target, connType, dsnName); }
    public bool deleteSavedConnection(int connType, int target, string dsnName) { return engine.DeleteSaved(connType, target, dsnName); }
    public string alterConnectString(string connStr, int action, string element, string value) { return engine.Alter(connStr, action, element, value); }
    public string encryptConnectString(string connStr) { return engine.Encrypt(connStr, true); }
    public string decryptConnectString(string connStr) { return engine.Encrypt(connStr, false); }
    public string getPrintableConnectString(string connStr) { return engine.Printable(connStr); }
    public string getConnectStringElement(string connStr, string element) { return engine.Element(connStr, element); }

    /// <summary>
    /// No dialog is shown here, so prompt changes nothing.
    /// </summary>
    public DacConnection* connect(string connectString, IntPtr parentHwnd, bool prompt) { return DACAPI.wrap<DacConnection>(engine.Connect(connectString)); }
    public DacConnection* connectWithCache(string dsnName, int type, IntPtr parentHwnd, bool prompt) { return DACAPI.wrap<DacConnection>(engine.ConnectWithCache(dsnName, type)); }
    public void updateCache(string dsnName, int type, string connectString) { DataSourceEngine.UpdateCache(dsnName, type, connectString); }
    public void clearCache(string dsnName, int type) { DataSourceEngine.ClearCache(dsnName, type); }
    public void clearCache() { DataSourceEngine.ClearCache(); }
    public bool saveConnectionToFile(string connStr, string fileName, string dsnName) { return engine.SaveToFile(connStr, fileName, dsnName); }
    public string getSyscatDsn(string parent, string dsn) { return engine.SyscatDsn(parent, dsn); }

    public void cleanup()
    {
        fixed (DacDataSource* self = &this)
        {
            DACAPI.release(self);
        }
    }
}

public unsafe struct DacConnection
{
    public IntPtr handle;

    private EngineConnection connection { get { return (EngineConnection)DACAPI.target(handle); } }

    private DacCursor* cursor(EngineCursor c) { return DACAPI.wrap<DacCursor>(c); }

    public string getErrorMessage() { return connection.Error; }
    public DacCursor* getSchemaList() { return cursor(connection.SchemaList()); }
    public DacCursor* getCatalogList() { return cursor(connection.CatalogList()); }
    public bool setCurrentCatalog(string catalog) { return connection.SetCurrentCatalog(catalog); }
    public string getCurrentCatalog() { return connection.CurrentCatalog; }
    public DacCursor* getTableList(string typeFilter, string catalog, string schema, string table) { return cursor(connection.TableList(typeFilter, catalog, schema, table)); }
    public DacCursor* select(string sql) { return cursor(connection.Select(sql, null)); }
    public string getConnectString() { return connection.ConnectString; }

    public string getStorableConnectString()
    {
        ConnectString cs = ConnectString.Parse(connection.ConnectString);
        cs.Remove("PWD");
        return cs.ToString();
    }

    public int getDBMSType() { return connection.DbmsType; }
    public string getDriverName() { return connection.DriverName; }
    public object getDriverInfo(int infoType) { return connection.DriverInfo(infoType); }
    public int execute(string sql) { return connection.Execute(sql, null); }
    public DacStatement* prepare(string sql, int bulkRows) { return DACAPI.wrap<DacStatement>(new EngineStatement(connection, sql, bulkRows)); }

    public bool setCommitEvery(int numRows)
    {
        SqliteDriver sqlite = connection as SqliteDriver;
        if (sqlite == null)
        {
            connection.Error = EngineConnection.NotSupported;
            return false;
        }
        return sqlite.SetCommitEvery(numRows);
    }

    public bool beginTransaction() { return connection.BeginTransaction(); }
    public bool endTransaction(bool commit) { return connection.EndTransaction(commit); }
    public DacCursor* getFieldTypes() { return cursor(connection.FieldTypes()); }
    public DacCursor* getTableInfo(string table, string schema, string catalog) { return cursor(connection.TableInfo(table, schema, catalog)); }
    public DacStmtGen* getStmtGen(int stmtType, string table, string schema) { return DACAPI.wrap<DacStmtGen>(new EngineStmtGen(connection, stmtType, table, schema)); }
    public DacBulkLoad* bulkLoad(string sql, int rowBufSize) { return DACAPI.wrap<DacBulkLoad>(new EngineBulkLoad(connection, sql, rowBufSize)); }
    public DacCursor* getProcedureList(string filter, string schema) { return cursor(connection.ProcedureList(filter, schema)); }
    public DacCursor* getProcedureInfo(string procedure, string schema) { return cursor(connection.ProcedureInfo(procedure, schema)); }
    public DacCursor* getPrimaryKeys(string table, string schema, string catalog) { return cursor(connection.PrimaryKeys(table, schema, catalog)); }
    public DacCursor* getForeignKeys(string table, string schema, string catalog, bool isPrimary) { return cursor(connection.ForeignKeys(table, schema, catalog, isPrimary)); }
    public DacCursor* getSpecialColumns(int idType, string table, string schema) { return cursor(connection.SpecialColumns(idType, table, schema)); }
    public DacCursor* getStatistics(bool unique, string table, string schema, string catalog) { return cursor(connection.Statistics(unique, table, schema, catalog)); }
    public int getDataSourceType() { return connection.SourceType; }

    /// <summary>
    /// The table's columns as field definitions, indexed where an index covers them; null when the
    /// table has no columns.
    /// </summary>
    public DacTableDef* getTableDef(string table, string schema, string catalog)
    {
        SqliteDriver sqlite = connection as SqliteDriver;
        List<object[]> columns = sqlite?.Columns(table, catalog);
        if (columns == null || columns.Count == 0)
        {
            connection.Error = sqlite == null ? EngineConnection.NotSupported : "No table " + table + ".";
            return null;
        }
        HashSet<string> indexed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        using (EngineCursor stats = sqlite.Statistics(false, table, schema, catalog))
        {
            while (stats.Next() == EngineCursor.Success)
            {
                indexed.Add(stats.StringValue(8));
            }
        }
        EngineTableDef def = new EngineTableDef { Table = table, Schema = schema ?? string.Empty };
        foreach (object[] c in columns)
        {
            DacFieldDef* f = def.Add();
            string declared = (string)c[1];
            int[] size = SqliteDriver.SizeOf(declared);
            f->name.set((string)c[0]);
            f->type = EngineCursor.TypeOfDeclared(declared);
            f->length = size[0];
            f->decimals = size[1];
            f->ODBCDef.set(declared);
            f->ODBCTypeId = SqliteDriver.SqlTypeOf(declared);
            f->indexed = indexed.Contains((string)c[0]);
        }
        return DACAPI.wrap<DacTableDef>(def);
    }

    public void cleanup()
    {
        fixed (DacConnection* self = &this)
        {
            DACAPI.release(self);
        }
    }
}

public unsafe struct DacCursor
{
    public IntPtr handle;

    private EngineCursor cursor { get { return (EngineCursor)DACAPI.target(handle); } }

    public int next() { return cursor.Next(); }
    public string getErrorMessage() { return cursor.Error; }
    public int getColumnCount() { return cursor.Names.Length; }
    public string getName(int column) { return cursor.Names[column]; }
    public Type getType(int column) { return cursor.ClrType(column); }
    public int getDFDataType(int column) { return cursor.Types[column]; }
    public bool isNull(int column) { return cursor.Value(column) == null; }
    public object getValue(int column) { return cursor.Value(column); }
    public string getStringValue(int column) { return cursor.StringValue(column); }
    public long getInt64Value(int column) { return Convert.ToInt64(cursor.Value(column) ?? 0L); }
    public double getDoubleValue(int column) { return Convert.ToDouble(cursor.Value(column) ?? 0d, System.Globalization.CultureInfo.InvariantCulture); }
    public bool getBooleanValue(int column) { return Convert.ToBoolean(cursor.Value(column) ?? false); }
    public DateTime getDateTimeValue(int column) { return cursor.DateValue(column); }

    /// <summary>
    /// A real number owned by the cursor until it is cleaned up.
    /// </summary>
    public DfbReal* getRealNumValue(int column)
    {
        DfbReal* real = (DfbReal*)DACAPI.nativeNew(sizeof(DfbReal));
        real->value = cursor.DecimalValue(column);
        cursor.Owned.Add((IntPtr)real);
        return real;
    }

    public void cleanup()
    {
        foreach (IntPtr p in cursor.Owned)
        {
            DACAPI.nativeDelete((void*)p);
        }
        fixed (DacCursor* self = &this)
        {
            DACAPI.release(self);
        }
    }
}

public unsafe struct DacStatement
{
    public IntPtr handle;

    private EngineStatement statement { get { return (EngineStatement)DACAPI.target(handle); } }

    public string getErrorMessage() { return statement.Error; }
    public bool setParameterInfo(int param, int type, int length) { return statement.SetParameterInfo(param, type, length); }
    public bool setParameter(int row, int param, object val) { return statement.SetParameter(row, param, val); }
    public int execute() { return statement.Execute(); }
    public DacCursor* select() { return DACAPI.wrap<DacCursor>(statement.Select()); }
    public DacCursor* getColSpec() { return DACAPI.wrap<DacCursor>(statement.ColSpec()); }

    public bool getParameterInfo(int param, out int type, out int length)
    {
        bool known = param >= 1 && param <= statement.ParamTypes.Length;
        type = known ? statement.ParamTypes[param - 1] : 0;
        length = known ? statement.ParamLengths[param - 1] : 0;
        statement.Error = known ? string.Empty : "No parameter " + param + ".";
        return known;
    }

    public void cleanup()
    {
        fixed (DacStatement* self = &this)
        {
            DACAPI.release(self);
        }
    }
}

public unsafe struct DacStmtGen
{
    public IntPtr handle;

    private EngineStmtGen gen { get { return (EngineStmtGen)DACAPI.target(handle); } }

    public string getErrorMessage() { return gen.Error; }
    public bool addFilterParameter(string fieldName, int type, int size) { return gen.AddFilter(fieldName); }
    public bool addFieldParameter(string fieldName, int type, int size) { return gen.AddField(fieldName); }
    public bool prepare(int bulkRows, bool getFieldInfo) { return gen.Prepare(bulkRows); }
    public string getSQL() { return gen.Sql; }
    public bool setFilterParameter(int param, object val) { return gen.SetFilter(param, val); }
    public bool setFieldParameter(int param, object val) { return gen.SetField(param, val); }
    public void setCurrentBulkRow(int row) { gen.SetCurrentBulkRow(row); }

    /// <summary>
    /// The generator's prepared statement, still owned by the generator; null before Prepare.
    /// </summary>
    public DacStatement* getStatement()
    {
        if (gen.Statement == null)
        {
            gen.Error = "The statement is not prepared.";
            return null;
        }
        if (gen.StatementObject == IntPtr.Zero)
        {
            gen.StatementObject = (IntPtr)DACAPI.wrap<DacStatement>(gen.Statement);
        }
        return (DacStatement*)gen.StatementObject;
    }

    public void cleanup()
    {
        DacStatement* stmt = (DacStatement*)gen.StatementObject;
        if (stmt != null)
        {
            stmt->cleanup();
        }
        fixed (DacStmtGen* self = &this)
        {
            DACAPI.release(self);
        }
    }
}

public unsafe struct DacBulkLoad
{
    public IntPtr handle;

    private EngineBulkLoad load { get { return (EngineBulkLoad)DACAPI.target(handle); } }

    public string getErrorMessage() { return load.Error; }
    public int getColumnCount() { return load.ColumnCount; }
    public bool setValue(int column, object val) { return load.SetValue(column, val); }
    public bool addRow(out int numWritten) { return load.AddRow(out numWritten); }
    public bool flush(out int numWritten) { return load.Flush(out numWritten); }

    public void cleanup()
    {
        fixed (DacBulkLoad* self = &this)
        {
            DACAPI.release(self);
        }
    }
}

/// <summary>
/// A table's name, schema and field definitions, and the DDL made from them.
/// </summary>
public unsafe class EngineTableDef : IDisposable
{
    public string Table = string.Empty;
    public string Schema = string.Empty;
    public string Error = string.Empty;
    public readonly List<IntPtr> Fields = new List<IntPtr>();

    public DacFieldDef* Add()
    {
        DacFieldDef* f = ((DacFieldDef*)DACAPI.nativeNew(sizeof(DacFieldDef)))->initialize();
        Fields.Add((IntPtr)f);
        return f;
    }

    public DacFieldDef* Field(int i) { return (DacFieldDef*)Fields[i]; }

    public string QualifiedName
    {
        get { return (Schema.Length == 0 ? string.Empty : SqliteDriver.Quote(Schema) + ".") + SqliteDriver.Quote(Table); }
    }

    /// <summary>
    /// Indexes of the fields in the given state (0 for create, 1 add, 2 drop), or, with -1, of the
    /// indexed ones.
    /// </summary>
    public List<int> Where(int state)
    {
        return Enumerable.Range(0, Fields.Count).Where(i => state < 0 ? Field(i)->indexed : Field(i)->state == state).ToList();
    }

    public string IndexName(int field, string nameOverride)
    {
        string name = string.IsNullOrEmpty(nameOverride) ? Table + "_" + Field(field)->name.ToString() + "_idx" : nameOverride;
        return (Schema.Length == 0 ? string.Empty : SqliteDriver.Quote(Schema) + ".") + SqliteDriver.Quote(name);
    }

    public void Dispose()
    {
        foreach (IntPtr f in Fields)
        {
            ((DacFieldDef*)f)->cleanup(1);
        }
        Fields.Clear();
    }
}

public unsafe struct DacTableDef
{
    public IntPtr handle;

    private EngineTableDef def { get { return (EngineTableDef)DACAPI.target(handle); } }

    public string getErrorMessage() { return def.Error; }
    public void setTableName(string name) { def.Table = name ?? string.Empty; }
    public string getTableName() { return def.Table; }
    public void setSchemaName(string name) { def.Schema = name ?? string.Empty; }
    public string getSchemaName() { return def.Schema; }
    public int getFieldCount() { return def.Fields.Count; }

    private bool check(int column)
    {
        def.Error = (column < 0 || column >= def.Fields.Count) ? "No field " + column + "." : string.Empty;
        return def.Error.Length == 0;
    }

    public DacFieldDef* getFieldDef(int column) { return check(column) ? def.Field(column) : null; }

    public void removeFieldDef(int column)
    {
        if (check(column))
        {
            def.Field(column)->cleanup(1);
            def.Fields.RemoveAt(column);
        }
    }

    public string generateFieldDefText(int column) { return check(column) ? def.Field(column)->definition() : null; }
    public DacFieldDef* addFieldDef() { return def.Add(); }

    public string generateCreateTable()
    {
        EngineTableDef d = def;
        return "CREATE TABLE " + d.QualifiedName + " (" + string.Join(", ", d.Where(0).Select(i => d.Field(i)->definition())) + ")";
    }

    public string generateDropTable() { return "DROP TABLE " + def.QualifiedName; }
    public int getNumIndicesToGenerate() { return def.Where(-1).Count; }
    public int getNumColumnsToAdd() { return def.Where(1).Count; }
    public int getNumColumnsToDrop() { return def.Where(2).Count; }

    private string nth(int state, int idx, Func<int, string> make)
    {
        List<int> fields = def.Where(state);
        def.Error = (idx < 0 || idx >= fields.Count) ? "No entry " + idx + "." : string.Empty;
        return def.Error.Length == 0 ? make(fields[idx]) : null;
    }

    public string generateAddColumn(int idx)
    {
        EngineTableDef d = def;
        return nth(1, idx, i => "ALTER TABLE " + d.QualifiedName + " ADD COLUMN " + d.Field(i)->definition());
    }

    public string generateDropColumn(int idx)
    {
        EngineTableDef d = def;
        return nth(2, idx, i => "ALTER TABLE " + d.QualifiedName + " DROP COLUMN " + SqliteDriver.Quote(d.Field(i)->name.ToString()));
    }

    public string generateAddColumns()
    {
        int n = getNumColumnsToAdd();
        List<string> list = new List<string>();
        for (int i = 0; i < n; i++) list.Add(generateAddColumn(i));
        return string.Join("; ", list);
    }

    public string generateDropColumns()
    {
        int n = getNumColumnsToDrop();
        List<string> list = new List<string>();
        for (int i = 0; i < n; i++) list.Add(generateDropColumn(i));
        return string.Join("; ", list);
    }

    public string generateCreateIndex(int idx, string nameOverride)
    {
        EngineTableDef d = def;
        return nth(-1, idx, i => "CREATE INDEX " + d.IndexName(i, nameOverride) + " ON " + SqliteDriver.Quote(d.Table) + " (" + SqliteDriver.Quote(d.Field(i)->name.ToString()) + ")");
    }

    public string generateDropIndex(int idx, string nameOverride)
    {
        EngineTableDef d = def;
        return nth(-1, idx, i => "DROP INDEX " + d.IndexName(i, nameOverride));
    }

    public void cleanup()
    {
        fixed (DacTableDef* self = &this)
        {
            DACAPI.release(self);
        }
    }
}
