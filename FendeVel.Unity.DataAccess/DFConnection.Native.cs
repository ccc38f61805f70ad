/*
 * Forwards each connection call to a native connection pointer. Every method reads the pointer
 * through Native, which throws IxroRelException once the pointer has been cleared. Returned native
 * cursors, statements, generators, bulk loaders and table definitions are wrapped by that type's
 * Wrap, which turns a null pointer into a null result. Enum arguments go down as ints, and int
 * results come back cast to enums. Dispose cleans up the native connection once and clears the
 * pointer, so every later call throws.
 */
namespace FendeVel.Unity.DataAccess
{
    using System;
    using static DACAPI;

    /// <summary>
    /// The calls of DFConnection that go through the native connection.
    /// </summary>
    public partial class DFConnection
    {
        /// <summary>
        /// A null pointer gives null rather than a wrapper with no connection, so callers of the
        /// DFDataSource connect methods must check the result.
        /// </summary>
        internal static unsafe IDFConnection Wrap(DacConnection* connection)
        {
            if (connection == null)
                return null;

            DFConnection retVal = new DFConnection();
            retVal.SetConnectionObject((IntPtr)connection);
            return retVal;
        }

        unsafe DacConnection* Native
        {
            get
            {
                // Every call routes through this check, so any method used after Dispose throws
                // instead of dereferencing a null pointer.
                if (mConnection == null)
                    throw new IxroRelException("NoDacConnection");

                return mConnection;
            }
        }

        public virtual IDFDacCursor GetSchemaList()
        {
            unsafe { return DFDacCursor.Wrap(Native->getSchemaList()); }
        }

        public virtual IDFDacCursor GetCatalogList()
        {
            unsafe { return DFDacCursor.Wrap(Native->getCatalogList()); }
        }

        public virtual bool SetCurrentCatalog(string catalog)
        {
            unsafe { return Native->setCurrentCatalog(catalog); }
        }

        public virtual string GetCurrentCatalog()
        {
            unsafe { return Native->getCurrentCatalog(); }
        }

        /// <summary>
        /// filter selects the catalog; any table type is listed.
        /// </summary>
        public virtual IDFDacCursor GetTableList(string filter, string schema, string tableFilter)
        {
            unsafe { return DFDacCursor.Wrap(Native->getTableList(null, filter, schema, tableFilter)); }
        }

        public virtual IDFDacCursor GetTableListEx(string typeFilter, string catalogFilter, string schemaFilter, string tableFilter)
        {
            unsafe { return DFDacCursor.Wrap(Native->getTableList(typeFilter, catalogFilter, schemaFilter, tableFilter)); }
        }

        public virtual IDFTableDef GetTableDef(string table, string schema, string catalog)
        {
            unsafe { return DFTableDef.Wrap(Native->getTableDef(table, schema, catalog)); }
        }

        public virtual string GetQuoteChar()
        {
            object retVal;
            // If the lookup fails, the result is an empty string rather than null. A non-string
            // value would make the cast throw InvalidCastException.
            return GetDriverInfo(DriverInfoTypes.QuoteCharacter, out retVal) ? (string)retVal : string.Empty;
        }

        public virtual IDFDacCursor Select(string sql)
        {
            unsafe { return DFDacCursor.Wrap(Native->select(sql)); }
        }

        public virtual string GetConnectString()
        {
            unsafe { return Native->getConnectString(); }
        }

        public virtual string GetStorableConnectString()
        {
            unsafe { return Native->getStorableConnectString(); }
        }

        public virtual DatabaseEngineTypes GetDBMSType()
        {
            // The native int is cast straight to the enum, so an unknown code comes back as an
            // unnamed DatabaseEngineTypes value rather than raising an error.
            unsafe { return (DatabaseEngineTypes)Native->getDBMSType(); }
        }

        public virtual string GetDriverName()
        {
            unsafe { return Native->getDriverName(); }
        }

        public virtual bool GetDriverInfo(DriverInfoTypes infoType, out object retVal)
        {
            unsafe
            {
                retVal = Native->getDriverInfo((int)infoType);
                // A null result counts as failure, and retVal is then null.
                return retVal != null;
            }
        }

        public virtual bool Execute(string sql, out int numRows)
        {
            unsafe
            {
                // The native result is both row count and status. Any negative value means
                // failure, while 0 is a success that touched no rows. For example, -1 gives false
                // and 0 gives true.
                numRows = Native->execute(sql);
                return numRows >= 0;
            }
        }

        public virtual bool Execute(string sql)
        {
            int numRows;
            return this.Execute(sql, out numRows);
        }

        public virtual IDFDacStatement Prepare(string sql)
        {
            // A row count of 1 prepares an ordinary single-row statement. PrepareBulk passes the
            // caller's count instead, for statements filled row by row through SetParameterBulk.
            unsafe { return DFDacStatement.Wrap(Native->prepare(sql, 1)); }
        }

        public virtual IDFDacStatement PrepareBulk(string sql, int rowCount)
        {
            unsafe { return DFDacStatement.Wrap(Native->prepare(sql, rowCount)); }
        }

        public virtual bool SetCommitEvery(int numRows)
        {
            unsafe { return Native->setCommitEvery(numRows); }
        }

        public virtual bool BeginTransaction()
        {
            unsafe { return Native->beginTransaction(); }
        }

        public virtual bool EndTransaction(bool commit)
        {
            unsafe { return Native->endTransaction(commit); }
        }

        public virtual IDFDacCursor GetFieldTypes()
        {
            unsafe { return DFDacCursor.Wrap(Native->getFieldTypes()); }
        }

        public virtual IDFDacCursor GetTableInfo(string table, string schema, string catalog)
        {
            unsafe { return DFDacCursor.Wrap(Native->getTableInfo(table, schema, catalog)); }
        }

        public virtual IDFDacStmtGen GetStmtGen(StatementTypes stmtType, string table, string schema)
        {
            // The generator wrapper owns its native object. A statement handed out by its
            // GetStatement is wrapped without release, so disposing that statement leaves the
            // generator intact.
            unsafe { return DFDacStmtGen.Wrap(Native->getStmtGen((int)stmtType, table, schema)); }
        }

        public virtual IDFDacBulkLoad BulkLoad(string sql, int rowBufSize)
        {
            unsafe { return DFDacBulkLoad.Wrap(Native->bulkLoad(sql, rowBufSize)); }
        }

        public virtual IDFDacCursor GetProcedureList(string filter, string schema)
        {
            unsafe { return DFDacCursor.Wrap(Native->getProcedureList(filter, schema)); }
        }

        public virtual IDFDacCursor GetProcedureInfo(string procedure, string schema)
        {
            unsafe { return DFDacCursor.Wrap(Native->getProcedureInfo(procedure, schema)); }
        }

        public virtual IDFDacCursor GetPrimaryKeys(string table, string schema, string catalog)
        {
            unsafe { return DFDacCursor.Wrap(Native->getPrimaryKeys(table, schema, catalog)); }
        }

        public virtual IDFDacCursor GetForeignKeys(string table, string schema, string catalog, bool isPrimary)
        {
            unsafe { return DFDacCursor.Wrap(Native->getForeignKeys(table, schema, catalog, isPrimary)); }
        }

        public virtual IDFDacCursor GetSpecialColumns(SpecialColumnIDTypes idType, string table, string schema)
        {
            unsafe { return DFDacCursor.Wrap(Native->getSpecialColumns((int)idType, table, schema)); }
        }

        /// <summary>
        /// Unique lists unique indexes only; every other index type lists them all.
        /// </summary>
        public virtual IDFDacCursor GetStatistics(StatisticsIndexTypes indexType, StatisticsSearchTypes searchType, string table, string schema, string catalog)
        {
            unsafe { return DFDacCursor.Wrap(Native->getStatistics(indexType == StatisticsIndexTypes.Unique, table, schema, catalog)); }
        }

        public virtual DataSourceTypes GetDataSourceType()
        {
            unsafe { return (DataSourceTypes)Native->getDataSourceType(); }
        }

        public virtual string GetErrorMessage()
        {
            unsafe { return Native->getErrorMessage(); }
        }

        protected virtual void Dispose(bool disposing)
        {
            unsafe
            {
                // The null check means repeated Dispose calls reach cleanup only the first time.
                // Clearing the pointer makes later calls through Native throw.
                if (mConnection != null)
                {
                    mConnection->cleanup();
                    mConnection = null;
                }
            }
        }
    }
}
