// Stand-in for the native data access engine (DACAPI): a connection through one of its drivers.
using System;
using System.Collections.Generic;

namespace DacEngine
{
    /// <summary>
    /// What every driver offers. A driver that lacks a call leaves it failing with a message.
    /// </summary>
    public abstract class EngineConnection : IDisposable
    {
        public const string NotSupported = "The driver does not support this call.";

        protected EngineConnection(string connectString)
        {
            ConnectString = connectString;
            Error = string.Empty;
        }

        public string ConnectString { get; protected set; }

        public string Error { get; set; }

        public abstract int SourceType { get; }

        public abstract string DriverName { get; }

        /// <summary>
        /// DatabaseEngineTypes code of the DBMS behind the driver.
        /// </summary>
        public virtual int DbmsType { get { return 0; } }

        /// <summary>
        /// Runs sql with args bound in order to its '?' markers; null on failure.
        /// </summary>
        public abstract EngineCursor Select(string sql, IList<object> args);

        /// <summary>
        /// Rows changed, or -1 on failure.
        /// </summary>
        public abstract int Execute(string sql, IList<object> args);

        public virtual bool BeginTransaction() { return Fail(NotSupported); }
        public virtual bool EndTransaction(bool commit) { return Fail(NotSupported); }
        public virtual EngineCursor CatalogList() { return Unsupported(); }
        public virtual EngineCursor SchemaList() { return Unsupported(); }
        public virtual bool SetCurrentCatalog(string catalog) { return Fail(NotSupported); }
        public virtual string CurrentCatalog { get { return string.Empty; } }
        public virtual EngineCursor TableList(string typeFilter, string catalog, string schema, string table) { return Unsupported(); }
        public virtual EngineCursor TableInfo(string table, string schema, string catalog) { return Unsupported(); }
        public virtual EngineCursor FieldTypes() { return Unsupported(); }
        public virtual EngineCursor PrimaryKeys(string table, string schema, string catalog) { return Unsupported(); }
        public virtual EngineCursor ForeignKeys(string table, string schema, string catalog, bool isPrimary) { return Unsupported(); }
        public virtual EngineCursor SpecialColumns(int idType, string table, string schema) { return Unsupported(); }
        public virtual EngineCursor Statistics(bool unique, string table, string schema, string catalog) { return Unsupported(); }
        public virtual EngineCursor ProcedureList(string filter, string schema) { return Unsupported(); }
        public virtual EngineCursor ProcedureInfo(string procedure, string schema) { return Unsupported(); }
        public virtual string[] ColumnSpec(string sql) { Fail(NotSupported); return null; }

        /// <summary>
        /// The value of one DriverInfoTypes item.
        /// </summary>
        public virtual object DriverInfo(int infoType)
        {
            switch (infoType)
            {
                case 0: return DriverName;
                case 2: return DbmsType;
                case 7: return "\"";
                default: return null;
            }
        }

        public virtual void Dispose()
        {
        }

        protected bool Fail(string message)
        {
            Error = message;
            return false;
        }

        private EngineCursor Unsupported()
        {
            Fail(NotSupported);
            return null;
        }
    }
}
