/*
 * Declares what a connection wrapper offers: attaching a native connection, browsing catalogs,
 * schemas, tables, procedures, keys and statistics through cursors, running or preparing SQL,
 * transactions, and driver and error details. Metadata calls return IDFDacCursor, while statement
 * work returns IDFDacStatement, IDFDacStmtGen or IDFDacBulkLoad. Most other calls report success
 * as a bool and leave the reason to GetErrorMessage. DFConnection starts with a null pointer, so
 * SetConnectionObject must supply one before IsConnected turns true.
 */
namespace FendeVel.Unity.DataAccess
{
    using System;

    /// <summary>
    /// Summary description for IDFConnection.
    /// </summary>
    public interface IDFConnection /* Common */
    {
        void SetConnectionObject(IntPtr connection);

        IDFDacCursor GetSchemaList();
        IDFDacCursor GetCatalogList();
        bool SetCurrentCatalog(string catalog);
        string GetCurrentCatalog();
        IDFDacCursor GetTableList(string filter, string schema, string tableFilter);
        IDFDacCursor GetTableListEx(string typeFilter, string catalogFilter, string schemaFilter, string tableFilter);
        IDFTableDef  GetTableDef(string table, string schema, string catalog);
        string GetQuoteChar();
        IDFDacCursor Select(string sql);
        string GetConnectString();
        DatabaseEngineTypes GetDBMSType();
        string GetDriverName();
        bool GetDriverInfo(DriverInfoTypes infoType, out object retVal);
        /// <summary>
        /// This overload also hands back a row count through numRows.
        /// </summary>
        bool Execute(string sql, out int numRows);
        bool Execute(string sql);
        IDFDacStatement Prepare(string sql);
        bool SetCommitEvery(int numRows);
        bool BeginTransaction();
        bool EndTransaction(bool commit);
        /// <summary>
        /// DFConnection implements this as EndTransaction(true).
        /// </summary>
        bool EndTransaction();
        IDFDacCursor GetFieldTypes();
        IDFDacCursor GetTableInfo(string table, string schema, string catalog);
        IDFDacStmtGen GetStmtGen(StatementTypes stmtType, string table, string schema);
        IDFDacBulkLoad BulkLoad(string sql, int rowBufSize);
        IDFDacStatement PrepareBulk(string sql, int rowCount);
        IDFDacCursor GetProcedureList(string filter, string schema);
        IDFDacCursor GetProcedureInfo(string procedure, string schema);
        IDFDacCursor GetPrimaryKeys(string table, string schema, string catalog);
        IDFDacCursor GetForeignKeys(string table, string schema, string catalog, bool isPrimary);
        /// <summary>
        /// DFConnection implements this as the four-argument form with isPrimary false.
        /// </summary>
        IDFDacCursor GetForeignKeys(string table, string schema, string catalog);
        IDFDacCursor GetSpecialColumns(SpecialColumnIDTypes idType, string table, string schema);
        IDFDacCursor GetStatistics(StatisticsIndexTypes indexType, StatisticsSearchTypes searchType, string table, string schema, string catalog);
        DataSourceTypes GetDataSourceType();
        string GetErrorMessage();  /* Common */
        bool IsConnected { get; }
        string GetStorableConnectString();
    }
}
